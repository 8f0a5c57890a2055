/*
 * Base node for a layout and input tree of UI controls. Layout starts at a control and recurses
 * through active children. For each control it works out a pixel size from the anchors, borders
 * and DesignSize scaled by PixelScale, and positions it relative to the parent's centre in
 * screen-centred coordinates. It also multiplies alpha down the tree and passes the scale type on.
 * Input hooks are empty virtuals that subclasses override, and controls reach MouseManager through
 * mouseControl and OnEnable/OnDisable. A per-control dictionary caches Transform-to-Control
 * lookups for the layout walks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Evrerel.Interface
{
	public static class ControlExtensions 
	{
		/// <summary>
		/// Returns null when no child has that name or the child has no T; canBeMissing has no
		/// effect.
		/// </summary>
		public static T GetChild<T> (this Control control, string childName, bool canBeMissing = false) where T : Component
		{
            Transform child;
            child = control.transform.Find(childName);
            if (child != null) return child.GetComponent<T>();
            return null;
		}
	}
	
	public class Control : MonoBehaviour
	{		
		/// <summary>
		/// Per-axis placement. MIN_SIDE and MAX_SIDE pin to the negative or positive edge of the
		/// parent. BOTH_SIDE stretches between the borders, CENTER centres, and RATIO scales with
		/// the parent's growth since its InitialSize.
		/// </summary>
		public enum anchor
        {
			MIN_SIDE,
			MAX_SIDE,
			BOTH_SIDE,
			CENTER,
			RATIO
		};
		
		/// <summary>
		/// Added to the parent's scale type and clamped to 0..1 in Layout.
		/// </summary>
		public enum RelativeScale
        {
			as_parent,
			small = -1,
			big = 1
		};

		public bool keepProportions = false;
		
		public bool roundPixel;
        public RelativeScale relativeScale = RelativeScale.as_parent;
        [HideInInspector]
        public float forcedScale = 0.0f;
		
		public bool mouseControl = false;
		public anchor[] Anchor = new anchor[] {anchor.CENTER, anchor.CENTER};
		public Vector2 DesignSize = Vector2.zero;
        [HideInInspector]
        public Vector2 InitialSize = Vector2.zero;
		public Vector2 BorderMin = Vector2.zero;
		public Vector2 BorderMax = Vector2.zero;

        /// <summary>
        /// Both are in pixels, with the origin at the screen centre, and are set by Layout.
        /// </summary>
        protected Vector2 size = Vector2.zero;
        protected Vector2 position = Vector2.zero;
		
		public float alpha = 1.0f;
		protected float finalAlpha = 1.0f;
		protected int finalScaleType = 1;

        public float FinalAlpha
        {
            get { return finalAlpha; }
        }

        public int ScaleType
        {
            // as_parent uses the value from the last Layout; small gives 1 - 1 = 0 and big gives 1
            // + 1 clamped to 1.
            get 
            {
                if (relativeScale == Control.RelativeScale.as_parent)
                    return finalScaleType;
                else
                    return Math.Min(1, Math.Max(0, 1 + Convert.ToInt32(relativeScale)));
            }
        }

        public float PixelScale
        {
            get
            {
                if (forcedScale != 0)
                    return forcedScale;
                else
                    return Utils.PixelScale(ScaleType);
            }
        }

		public bool MouseControl
		{
            get
            {
                return mouseControl;
            }

            set
            {
                if (mouseControl == value) return;
                mouseControl = value;

                // When the object is inactive, only the flag changes, and OnEnable registers it
                // later.
                if (gameObject.activeSelf)
                {
                    if (value)
                        MouseManager.Register(this);
                    else
                        MouseManager.Unregister(this);
                }
            }
		}

        /// <summary>
        /// Null results are cached too, so a transform without a Control is not searched again.
        /// </summary>
        private Dictionary<Transform, Control> components = new Dictionary<Transform, Control>();
        public Control GetComponent(Transform tr)
        {
            Control c;
            if (!components.TryGetValue(tr, out c))
            {
                c = tr.GetComponent<Control>();
                components[tr] = c;
            }
            return c;
        }

		public virtual void Awake()
		{
		}

        /// <summary>
        /// Starts at infinity so the first Layout always writes transform.localPosition.
        /// </summary>
        protected Vector3 local_position = Vector3.one * float.PositiveInfinity;

		private void Register()
		{
			MouseManager.Register(this);
		}
		private void Unregister()
		{
			MouseManager.Unregister(this);
		}

        public void SetActive(bool active)
        {
            var gameobj = this.gameObject;
            // Does nothing when the state is unchanged. On activation it lays the control out
            // again, because Layout skips children that are inactive.
            if (active == gameobj.activeSelf) return;
            gameobj.SetActive(active);
            if (active)
            {
                Layout(this.get_parent());
            }
        }
		
		protected virtual void OnEnable()
		{
            if (InitialSize == Vector2.zero)
                InitialSize = DesignSize;
            
            if (mouseControl)
				Register();
			
			OnEnableImplEvrerel();
		}
		protected virtual void OnDisable()
		{
            // если вызываем, т.к. может быть отключен и удален
            Unregister();

			OnDisableImplEvrerel();
		}
		
		public virtual void OnBegin(Vector2 pos)
		{}
		public virtual void OnEnd()
		{}
        public virtual void On3DTouch(Vector2 pos, float pressure, float maxPressure)
        { }
		public virtual void OnEnableImplEvrerel()
		{}
		public virtual void OnDisableImplEvrerel()
		{}
		
		public virtual void OnClick(Vector2 pos)
		{}
		public virtual void OnMove(Vector2 pos, Vector2 deltaPos)
		{}
		public virtual void OnMoveRight(Vector2 pos, Vector2 deltaPos)
		{}
		public virtual void OnMove2(Vector2[] pos, Vector2[] deltaPos)
		{}
		public virtual void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime)
		{}
		public virtual void OnSlide2(Vector2[] pos, Vector2[] speed)
		{}
		public virtual void OnWheel(float wheel)
		{}
		public virtual void OnLoseFocus()
		{}

		public virtual bool IsScrollable()
		{
			return false;
		}

		public virtual bool ScrollMousePriority
		{
			get { return false; }
		}

        private float _moveSensitivity = 20.0f;
        public float MoveSensitivity
        {
            get { return _moveSensitivity; }
            set { _moveSensitivity = value; }
        }

        /// <summary>
        /// For a dpi of 300 and the default sensitivity of 20, this gives 20 * 3 = 60. When the
        /// device reports a dpi of 0, it falls back to PixelScale(1).
        /// </summary>
        public virtual float ClickLimit()
        {
            return MoveSensitivity * (Device.dpi != 0 ? Device.dpi / 100 : Utils.PixelScale(1));
        }


		public virtual Vector2 get_size(bool in_points)
		{
			return !in_points ? this.size : this.size / this.PixelScale;
		}

        public Vector2 get_expected_size(Control parent, bool in_points)
        {
            return get_expected_size(parent.size, parent.get_ratio(), in_points);
        }

		public Vector2 get_expected_size(Vector2 parent_size, Vector2 parent_ratio, bool in_points)
		{
			Vector2 expected_size = Vector2.zero;
			for (int axe = 0; axe != 2; ++axe)
			{
                // BOTH_SIDE fills the parent minus its borders. A parent of 400, borders of 10 and
                // 10, and scale 2 give 400 - 40 = 360.
                if (this.Anchor[axe] == anchor.BOTH_SIDE)
                    expected_size[axe] = parent_size[axe] - (this.BorderMin[axe] + this.BorderMax[axe]) * this.PixelScale;
                else if (this.Anchor[axe] == anchor.RATIO)
                    expected_size[axe] = this.DesignSize[axe] * this.PixelScale * parent_ratio[axe];
                else
                    expected_size[axe] = this.DesignSize[axe] * this.PixelScale;
			}
            // Fits InitialSize inside the computed size by its smaller axis ratio. Initial
            // (100,50) against (300,100) gives min(3,2) = 2, so the result is (200,100).
            if (keepProportions && InitialSize != Vector2.zero)
            {
                float minScale = InitialSize.x > 0 ? expected_size.x / InitialSize.x : expected_size.y / InitialSize.y;
                float maxScale = InitialSize.y > 0 ? expected_size.y / InitialSize.y : minScale;
                expected_size = InitialSize * Mathf.Min(minScale, maxScale);
            }
			return !in_points ? expected_size : expected_size / this.PixelScale;
		}

        public Vector2 get_sufficient_size(bool self_include, bool in_points)
        {
            Vector2 sufficientSize = !self_include ? Vector2.zero : this.DesignSize * this.PixelScale;
            for (var i = 0; i != this.transform.childCount; ++i)
            {
                var child = this.transform.GetChild(i);
                if (!child.gameObject.activeSelf) continue;
                var c = this.GetComponent(child);
                if (c == null) continue;
                // Recursively takes the largest extent of any active child including its borders,
                // so the result covers the whole visible subtree.
                sufficientSize = Vector2.Max(sufficientSize, c.get_sufficient_size(true, false) + (c.BorderMin + c.BorderMax) * c.PixelScale);
            }
            return !in_points ? sufficientSize : sufficientSize / this.PixelScale;
        }

		/// <summary>
		/// Current size in points divided by InitialSize; an axis with InitialSize 0 stays at 1.
		/// </summary>
		public Vector2 get_ratio()
		{
			Vector2 ratio = Vector2.one;
			for (int axe = 0; axe != 2; ++axe)
			{
				if (this.InitialSize[axe] != 0.0f)
					ratio[axe] = this.size[axe] / PixelScale / this.InitialSize[axe];
			}
			return ratio;
		}

		public Vector2 get_position()
		{
            return this.position;
		}

		public Control get_parent()
		{
			if (this.transform.parent != null)
				return GetComponent(this.transform.parent);
			return null;
		}

		public void Layout()
		{
			Layout(null);
		}

		protected T GetChild<T>(string childName, bool isRaw = false) where T : Component
		{
			return ControlExtensions.GetChild<T>(this, childName);
		}

		public virtual void Layout(Control parent)
		{
            var state = parent == null ? alpha : parent.finalAlpha * alpha;
            // The first time alpha reaches 0 the subtree is still laid out once; later calls while
            // it stays at 0 skip the whole subtree.
            if (finalAlpha == 0 && state == 0) return;
            finalAlpha = state;

			int final_scale_type;
			Vector2 parent_size, parent_ratio, parent_position;

			if (parent == null)
			{
				// A root control fills the screen at scale type 1 with its centre at the origin.
				final_scale_type = 1;
				parent_size = new Vector2(Screen.width, Screen.height);
				parent_ratio = Vector2.one;
				parent_position = Vector2.zero;
			}
			else
			{
				final_scale_type = parent.ScaleType;
				parent_size = parent.size;
				if (this.Anchor[0] == anchor.RATIO || this.Anchor[1] == anchor.RATIO)
					parent_ratio = parent.get_ratio();
				else
					parent_ratio = Vector2.one;
				parent_position = parent.position;
			}
			
			this.finalScaleType = Math.Min(1, Math.Max(0, Convert.ToInt32(this.relativeScale) + final_scale_type));
            size = get_expected_size(parent_size, parent_ratio, false);

            Vector2 offset = Vector2.zero;
			
			for (int axe = 0; axe != 2; ++axe)
			{
				if (this.Anchor[axe] == anchor.MIN_SIDE)
				{
                    // A parent of 800, a size of 100, border 10 and scale 1 give -400 + 50 + 10 =
                    // -340.
                    offset[axe] = -parent_size[axe] / 2 + size[axe] / 2 + this.BorderMin[axe] * this.PixelScale;
				}
				else if (this.Anchor[axe] == anchor.MAX_SIDE)
				{
                    offset[axe] = parent_size[axe] / 2 - size[axe] / 2 - this.BorderMax[axe] * this.PixelScale;
				}
				else if (this.Anchor[axe] == anchor.BOTH_SIDE || this.Anchor[axe] == anchor.CENTER)
				{
                    // Shifts by half the border difference, so unequal borders push the control
                    // toward the smaller one.
                    offset[axe] = (this.BorderMin[axe] / 2 - this.BorderMax[axe] / 2) * this.PixelScale;
				}
				else if (this.Anchor[axe] == anchor.RATIO)
				{
                    // Places the left or bottom edge at BorderMin scaled by the parent's growth
                    // ratio.
                    offset[axe] = -parent_size[axe] / 2 + (this.DesignSize[axe] / 2 + this.BorderMin[axe]) * this.PixelScale * parent_ratio[axe];
				}
			}
			
            position = parent_position + offset;
			
			// Rounds in corner-origin screen pixels, so the control lands on whole pixels for any
			// screen parity.
			if (this.roundPixel)
            {
                Vector2 screenRect = new Vector2(Screen.width, Screen.height) / 2;
                Vector2 p = position + screenRect;
                p = new Vector2(Mathf.FloorToInt(p.x + 0.5f), Mathf.FloorToInt(p.y + 0.5f));
                position = p - screenRect;
            }

            Vector3 localPos = new Vector3(position.x, position.y, transform.localPosition.z);
            // Turns the screen-centred position into one relative to the parent transform's world
            // x and y.
            if (parent != null)
            {
                localPos.x -= transform.parent.position.x;
                localPos.y -= transform.parent.position.y;
            }
            // Writes to the transform only when the value changed.
            if (local_position != localPos)
            {
                local_position = localPos;
                transform.localPosition = localPos;
            }
            // Subclasses see their final size and position here, before any child is laid out.
            this.OnLayout();
			
			for (int i = 0, n = this.transform.childCount; i != n; ++i)
			{
				Transform child = this.transform.GetChild(i);
				if (!child.gameObject.activeSelf)
					continue;
                var c = this.GetComponent(child);
                if (c == null) continue;
				c.Layout(this);
			}
		}

		public virtual void OnLayout()
		{}

		/// <summary>
		/// screenPos is measured from the bottom-left corner and is shifted to centre origin. The
		/// lower edges count as inside and the upper edges do not.
		/// </summary>
		public bool InRect(Vector2 position, Vector2 size, Vector2 screenPos)
		{
            Vector2 center = screenPos - new Vector2(Screen.width, Screen.height) / 2;
			return center.x >= position.x - size.x / 2 &&
				   center.x < position.x + size.x / 2 &&
				   center.y >= position.y - size.y / 2 &&
				   center.y < position.y + size.y / 2;
		}

		public virtual bool HitTest(Vector2 pos)
		{
			return this.InRect(this.position, this.size, pos);
		}

		private void OnDestroy()
		{
		}

        /// <summary>
        /// Snaps a point value to a whole pixel. At PixelScale 2, 10.3 becomes 20.6 pixels, rounds
        /// to 21, and returns 10.5. Values that already fall on whole pixels come back unchanged.
        /// </summary>
        public float WholePixel(double x)
        {
            double y = x * PixelScale;
            if ((float) y == (int) y)
                return (float)x;
            return (float)(Math.Floor(y + 0.5) / PixelScale);
        }

		/// <summary>
		/// Rounds up to an even number of pixels: at PixelScale 1, 87 becomes ceil(43.5) * 2 = 88.
		/// </summary>
		public float EvenSize(double x)
		{
            return (float)(Math.Ceiling((float)(x * PixelScale / 2)) * 2 / PixelScale);
		}

        public Vector2 WholeVector(double x, double y)
        {
            return new Vector2(WholePixel(x), WholePixel(y));
        }

        public Vector2 WholeVector(Vector2 v)
        {
            return WholeVector(v.x, v.y);
        }
	}
}
