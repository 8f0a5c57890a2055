/*
 * Data source for a list whose items move along a curve. The roll creates and destroys item
 * controls by index. It positions and sizes each one from a progress value, for example 0.5 for
 * halfway from the item's slot to the center, and 1.5 for halfway on to the opposite slot.
 */
using UnityEngine;

namespace Evrerel.Interface {
	public interface ICurveRoll {
		// create gui object from the list. if can't, return null
		Control CreateItem(int index);
		// can be the object destroyed by the list? kind of convention
		bool WillItemDestroy(Control ctrl, int index);
		// call click on item event in the client
		void OnItemClick(int index);

		///////////////////////////////////////////////////////////////////////
		// return the disire offset for the item. _progress = 0 in the item pos,
		// _progress = 1 in the center, _progress = 2 in the opposit pos
		Vector2 CurveOffset(float progress);
		///////////////////////////////////////////////////////////////////////
		// return the disire size for the item. _progress = 0 in the item pos,
		// _progress = 1 in the center, _progress = 2 in the opposit pos
		Vector2 CurveSize(float progress);
	}
	/// <summary>
	/// Items can implement this to react as their progress value changes.
	/// </summary>
	public interface ICurveRollItem
	{
		void VisualProgressDidChanged(float visualProgress);
	}
}
