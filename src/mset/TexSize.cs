/*
 * Each value is a power-of-two exponent: _16 is 4 (2^4 = 16), _1024 is 10.
 */
using UnityEngine;

namespace mset
{
	public enum TexSize {			// Texture Size
		_16 = 4,
		_32,
		_64,
		_128,
		_256,
		_512,
		_1024
	};
}
