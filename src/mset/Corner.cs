/*
 * Four image corners, numbered 0 to 3.
 */
using UnityEngine;

namespace mset
{
    // corner mapping for the current image
    public enum Corner {
		TopLeft = 0,
		TopRight,
		BottomLeft,
		BottomRight
	};
}
