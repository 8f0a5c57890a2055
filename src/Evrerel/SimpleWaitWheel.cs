/*
 * Spins the sprite about the view axis at Speed half-turns per second, in whole-degree steps.
 */
using UnityEngine;

namespace Evrerel
{
	namespace Interface
	{
		public class SimpleWaitWheel : Sprite
		{
			public float Speed = 1f;

			void Update ()
			{
				this.transform.rotation = Quaternion.AngleAxis(-(int)(Time.time * Speed * 180f) % 360, Vector3.forward);
			}
		}

	}
}
