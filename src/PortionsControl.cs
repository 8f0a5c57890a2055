/*
 * Lays its children out side by side in columns, with widths taken from a portions array that has
 * one entry per child. Equal portions are generated when none are set, or when the current ones
 * were generated and the child count has changed. Portions set through the property are kept; if
 * their count does not match the children, layout is skipped. Adding or removing children triggers
 * a new layout.
 */
using System.Linq;
using UnityEngine;
using Evrerel.Interface;

public class PortionsControl : Control
{
	#region Fields

	[SerializeField]
	private float[] _portions = null;
	private bool _isPortionsAutoset = false;

	#endregion

	#region Constructor

	public PortionsControl() : base()
	{
	}

	#endregion

	#region Control

	private void OnTransformChildrenChanged()
	{
		Layout(get_parent());
	}

	public override void OnLayout()
	{
		base.OnLayout();

		var count = gameObject.transform.childCount;
		if (_portions == null || _portions.Length == 0 ||
			_isPortionsAutoset && count != _portions.Length)
		{
			SetEqualPortions(count);
			_isPortionsAutoset = true;
		}

		if (_portions == null || _portions.Length != count)
			return;

		if (count == 1)
		{
			var child = transform.Cast<Transform>().FirstOrDefault();
			LayoutTheOnlyChildControl(child.GetComponent<Control>());
		}
		else
		{
			int i = 0;
			int offset = 0;
			foreach (Transform child in transform)
			{
				var portion = _portions[i];
				var childControl = child.GetComponent<Control>();
				var shift = LayoutChildControl(childControl, portion, offset, i == count - 1);
				// Offsets build up in whole points, so each child starts where the previous one
				// ended.
				offset += shift;
				i++;
			}
		}
	}

	#endregion

	#region Properties

	public float[] Portions
	{
		get
		{
			return _portions;
		}
		set
		{
			_portions = value;
			_isPortionsAutoset = false;
		}
	}

	#endregion

	#region Functions

	private void LayoutTheOnlyChildControl(Control child)
	{
		if (child == null)
			return;
	
		child.Anchor = new anchor[2] { anchor.BOTH_SIDE, anchor.BOTH_SIDE };
		child.BorderMin = Vector2.zero;
		child.BorderMax = Vector2.zero;
	}

	private int LayoutChildControl(Control child, float portion, int offset, bool isLast)
	{
		if (child == null)
			return 0;

		var size = get_size(true);
		// Portions below 1 are fractions of the width, others are absolute widths in points; the
		// last child takes whatever remains. For example, width 301 with three equal portions
		// gives 100, 100 and 101.
		int width = (portion < 1) ? (int)(size.x * portion) : (int)portion;
		
		if (isLast)
			width = (int)size.x - offset;

		child.Anchor = new anchor[2] { anchor.MIN_SIDE, anchor.BOTH_SIDE };
		child.BorderMin = new Vector2(offset, 0);
		child.BorderMax = new Vector2(size.x - (offset + width), 0);
		child.DesignSize = new Vector2(width, size.y);
		return width;
	}

	private void SetEqualPortions(int n)
	{
		if (n <= 0)
		{
			_portions = null;
			return;
		}

		var equal = 1f / n;
		var temp = new float[n];
		for(int i = 0; i < n; ++i)
			temp[i] = equal;

		_portions = temp;
	}

	#endregion
}
