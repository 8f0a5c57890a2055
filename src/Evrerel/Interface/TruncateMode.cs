/*
 * Ways to fit text into a width.
 */
using UnityEngine;

namespace Evrerel.Interface {
	public enum TruncateMode {
		Truncate = 0,			//cut some chars from the text to get to the needed width
		Resize,					//lower the size of the text to get to the needed width
		DoNothing,				//do nothing, return false
		Dynamic,				//measured wrapping, "..." truncation, shrink to fit
	}
}
