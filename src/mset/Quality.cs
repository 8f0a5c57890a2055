/*
 * Quality presets, from ultra (0) to custom.
 */
using UnityEngine;

namespace mset
{
	public enum Quality {
		ultra = 0,
		high,
		medium,
		low,
		custom
	};
}
