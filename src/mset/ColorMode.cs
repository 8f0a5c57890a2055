/*
 * Color encodings for textures, and LDR or HDR labels.
 */
using UnityEngine;

namespace mset
{
	public enum ColorMode {
		RGB8 = 0,	// Linear (gamma 1.0)
		RGBM8,		// Linearized 8-bit sRGB (gamma 2.2), 
		RGBE8
	};
	
	public enum ColorModeLabel {
		LDR = 0,	// Color Mode LDR
		HDR			// Color Mode HDR
	};
}
