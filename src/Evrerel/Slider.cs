/*
 * A slider whose knob follows the pointer. Press, move and release set Progress (0..1) from the
 * pointer position along one axis and report it through OnChanged; release also raises OnSlideEnd.
 * OnLayout then places the knob and stretches the optional track up to it. A child named normal
 * must exist, while pressed and track are optional and are looked up by name in Awake.
 */
using UnityEngine;

namespace Evrerel
{
    namespace Interface
    {
        public class Slider : Control
        {
            public delegate void OnSlideEndDelegate(Slider who);
            public OnSlideEndDelegate OnSlideEnd;

            public delegate void OnSliderDelegate(Slider who, float progress, bool moving);
            public OnSliderDelegate OnChanged;

            protected Control normal; // inactive basic slider
            protected Control pressed; // active sliderw
            private Control track;
            
            public float Progress = 0.5f;
            public bool horizontal = true;
            private const int axisX = 0, axisY = 1;

            public Slider()
                : base()
            {

            }
            public override void Awake()
            {
                base.Awake();

                normal = transform.Find("normal").GetComponent<Control>();
                normal.gameObject.SetActive(true);

                int axis = horizontal ? axisX : axisY;
                // Knobs are anchored to the min side so OnLayout can place them by setting
                // BorderMin alone.
                normal.Anchor[axis] = anchor.MIN_SIDE;

				Transform pressedTransform = transform.Find("pressed"); 
				if (pressedTransform != null)
					pressed = pressedTransform.GetComponent<Control>();
				
                if (pressed != null)
                {
                    pressed.gameObject.SetActive(false);
                    pressed.Anchor[axis] = anchor.MIN_SIDE;
                }

				Transform trackTransform = transform.Find ("track");
				if (trackTransform != null)
					track = trackTransform.GetComponent<Control>();

                mouseControl = true;

            }
        

		#region Control paradigm

		private void SetPressed(bool toSet)
		{
			// Swaps the visible knob; without a pressed child, the normal knob is simply hidden
			// while dragging.
			normal.gameObject.SetActive(!toSet);
			if (pressed != null)
				pressed.gameObject.SetActive(toSet);
		}
		public override void OnBegin(Vector2 pos)
		{
			SetPressed(true);
			SetProgressByPos(pos);
            if (OnChanged != null)
                OnChanged(this, Progress, false);
		}
		
		private void SetProgressByPos(Vector2 pos)
		{
			// Moves the pointer from screen pixels to the screen centre, the origin position is
			// subtracted in, and then to the slider's min corner. For example, an offset of 50 on
			// a 200-pixel width gives Progress 0.25; a zero size leaves Progress unchanged.
			var offset = pos - new Vector2(Screen.width, Screen.height) / 2f - (position - size / 2);

            int axis = horizontal ? axisX : axisY;
            if (size[axis] > 0f)
                Progress = Mathf.Clamp01(offset[axis] / size[axis]); // relatively to size in points
		}

		public override void OnEnd()
		{
			SetPressed(false);

            if (OnChanged != null)
                OnChanged(this, Progress, false);
            if (OnSlideEnd != null)
                OnSlideEnd(this);
		}
		
		public override void OnMove(Vector2 pos, Vector2 deltaPos)
		{
			SetProgressByPos(pos);
			if (OnChanged != null)
				OnChanged(this, Progress, true);
		}
		
		public override bool IsScrollable()
		{
			return true;
		}

		#endregion
		

        // Layout slider knobs(pressed and normal) to be in current position and size. 
        // Changing scrollbar by external forces will look wrong.
        public override void OnLayout()
        {
            Vector2 offsetPos = normal.BorderMin + normal.DesignSize / 2;        // offset of knob's position relative to the left border in points

            int axis = horizontal ? axisX : axisY;
            // Knob centre in points. For example, a 200-pixel width at PixelScale 2 and Progress
            // 0.25 puts it at 25 points, and a 20-point knob then gets BorderMin 15.
            offsetPos[axis] = Mathf.Clamp(Progress * size[axis], 0, size[axis]) / PixelScale;
            normal.BorderMin[axis] = offsetPos[axis] - normal.DesignSize[axis] / 2;
            if (pressed != null)
                pressed.BorderMin[axis] = normal.BorderMin[axis];
			
			// The track grows from the min side up to the knob centre.
			if (track != null)
				track.DesignSize[axis] = offsetPos[axis];
        }
		
        public override bool HitTest(Vector2 pos)
        {
            Vector2 slideraabb = size; // size of slider in pixels
            int axis = horizontal ? axisX : axisY;
            // The hit area is widened along the slider's axis by one knob size in pixels.
            slideraabb[axis] += normal.DesignSize[axis] * PixelScale;

            return InRect(position, slideraabb, pos);
        }
        }
    }
}
