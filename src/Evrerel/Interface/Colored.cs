/*
 * Stores a colour tag, a base colour and a final colour.
 */
using UnityEngine;

namespace Evrerel.Interface
{
	public class Colored : Control
	{
		public string colorTag;
		public Color color = Color.white;
		protected Color finalColor = Color.white;
	}
}
