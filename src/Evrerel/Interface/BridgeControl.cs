/*
 * Passes every touch, mouse, wheel, focus and enable/disable callback straight on to another
 * control, so one control's hit area can drive another. Scroll priority and the click limit come
 * from the destination. The bridge itself always reports that it is not scrollable. Every member
 * dereferences destination, so it must be assigned before any event arrives.
 */
using UnityEngine;

namespace Evrerel.Interface
{
    public class BridgeControl : Control
    {
        /// <summary>
        /// Receives every forwarded call; must not be null.
        /// </summary>
        public Control destination;

        public override void OnBegin(Vector2 pos)
        {
            destination.OnBegin(pos);
        }

        public override void OnEnd()
        {
            destination.OnEnd();
        }

        /// <summary>
        /// The destination's own enable hook also runs when it is enabled, so it may see this call
        /// more than once.
        /// </summary>
        public override void OnEnableImplEvrerel()
        {
            destination.OnEnableImplEvrerel();
        }

        public override void OnDisableImplEvrerel()
        {
            destination.OnDisableImplEvrerel();
        }



        public override void OnClick(Vector2 pos)
        {
            destination.OnClick(pos);
        }

        public override void OnMove(Vector2 pos, Vector2 deltaPos)
        {
            destination.OnMove(pos, deltaPos);
        }

        public override void OnMoveRight(Vector2 pos, Vector2 deltaPos)
        {
            destination.OnMoveRight(pos, deltaPos);
        }

        public override void OnMove2(Vector2[] pos, Vector2[] deltaPos)
        {
            destination.OnMove2(pos, deltaPos);
        }

        public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime)
        {
            destination.OnSlide(pos, deltaPos, deltaTime);
        }

        public override void OnSlide2(Vector2[] pos, Vector2[] speed)
        {
            destination.OnSlide2(pos, speed);
        }

        public override void OnWheel(float wheel)
        {
            destination.OnWheel(wheel);
        }

        public override void OnLoseFocus()
        {
            destination.OnLoseFocus();
        }

        /// <summary>
        /// Returns false whatever the destination reports, while ScrollMousePriority below is taken
        /// from the destination.
        /// </summary>
        public override bool IsScrollable()
        {
            return false;
        }

        public override bool ScrollMousePriority
        {
            get { return destination.ScrollMousePriority; }
        }

        public override float ClickLimit()
        {
            return destination.ClickLimit();
        }
    }
}
