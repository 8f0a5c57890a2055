/*
 * Base for panels that slide or fade while opening and closing. Open and Close set State to
 * Opening or Closing. They start a shared AnimatedFloat toward 1 or 0 and set its finish callback
 * to DidOpen or DidClose, which settle the state and raise the matching event. Update advances
 * that value each frame and feeds it to UpdateAppearanceProgress. The horizontal anchor decides
 * the effect: min- or max-side panels slide by one PanelWidth, stretched panels fade, and custom
 * ones are left to subclasses.
 */
using System;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel
{
    namespace Interface
    {
        public abstract class Panel : Control
        {
            #region Constants

            public const float CLOSED = 0f;
            public const float OPENED = 1f;

            #endregion

            #region Fields

            [SerializeField]
            private string _notificationTag = null;
            [SerializeField]
            private float _openingTime = 0.25f;

            #endregion

            #region Events

            public event Action<Panel> OnWillOpen;
            public event Action<Panel> OnDidOpen;
            public event Action<Panel> OnWillClose;
            public event Action<Panel> OnDidClose;

            #endregion

            #region Properties

            public string NotificationTag { get { return _notificationTag; } }

            /// <summary>
            /// Fraction of the screen width a default-width panel may take before PanelWidth
            /// switches to the whole screen width.
            /// </summary>
            private static float fullScreenKoef = 2f / 3f; /* does not cover > 66% of screen */

            /**
             * 320 or 400 are max portrait widths
             * for iPhone and iPad
             */
            private static float? _defaultSize = null;
            /// <summary>
            /// Computed from Device.IsTablet on first access and then cached in the static nullable
            /// for every panel.
            /// </summary>
            private static float defaultSize { 
                get {
                    if (!_defaultSize.HasValue)
                        _defaultSize = Device.IsTablet ? 400 : 320;

                    return _defaultSize.Value;
                } 
            }

            public enum PanelState { Closed, Opened, Closing, Opening }
            public PanelState State { get; private set; }

            #endregion

            #region Animation functions

            /// <summary>
            /// Progress from 0 (CLOSED) to 1 (OPENED); WillOpen and WillClose overwrite its finish
            /// callback, so only the most recently started transition reports completion.
            /// </summary>
            private AnimatedFloat _animation = new AnimatedFloat();

            public virtual void Update()
            {
                var animationState = _animation.Update(Time.deltaTime);
                UpdateAppearanceProgress(animationState);
            }
            #endregion
            #region Appearance functions

            public bool IsOpened { get { return State == PanelState.Opened; } }
            public bool IsClosed { get { return State == PanelState.Closed; } }
            public bool IsOpening { get { return State == PanelState.Opening; } }
            public bool IsClosing { get { return State == PanelState.Closing; } }
            public bool IsAnimating { get { return IsOpening || IsClosing; } }

            public void Open()
            {
                // A closing panel passes this check, so opening it mid-close restarts the
                // animation toward OPENED and replaces DidClose with DidOpen as the finish
                // callback.
                if (!IsOpened && !IsOpening)
                    WillOpen();
            }

            /// <summary>
            /// Should not be called directly
            /// </summary>
            public virtual void WillOpen()
            {
                State = PanelState.Opening;
                // Activated before sizing and the first appearance update, so the panel is placed
                // at its closed position before the animation runs.
                SetActive(true);
                InitSize();
                InitAppearance();

                _animation.OnFinish = DidOpen;
                _animation.StartAnimation(OPENED, _animation.Current, Curve.NonLinear, _openingTime);
                OnWillOpen.Raise(this);
            }

            /// <summary>
            /// Should not be called directly
            /// </summary>
            public virtual void DidOpen()
            {
                State = PanelState.Opened;
                OnDidOpen.Raise(this);
            }

            /// <summary>
            /// Should not be called directly
            /// </summary>
            public virtual void WillClose()
            {
                State = PanelState.Closing;

                _animation.OnFinish = DidClose;
                _animation.StartAnimation(CLOSED, _animation.Current, Curve.NonLinear, _openingTime);
                OnWillClose.Raise(this);
            }

            /// <summary>
            /// Should not be called directly
            /// </summary>
            public virtual void DidClose()
            {
                State = PanelState.Closed;
                // Deactivated only when the close animation finishes, so the panel stays visible
                // while it slides out or fades.
                SetActive(false);
                OnDidClose.Raise(this);
            }

            public virtual void Close()
            {
                if (!IsClosing && !IsClosed)
                    WillClose();
            }

            #endregion

            #region Anchor

            public enum PanelAnchorType { Left, Right, Full, Custom }

            public virtual PanelAnchorType PanelAnchorX
            {
                get
                {
                    // Only the horizontal anchor is read; any value other than the three listed
                    // ones is treated as Custom.
                    switch (Anchor[0])
                    {
                        case anchor.BOTH_SIDE: return PanelAnchorType.Full;
                        case anchor.MIN_SIDE: return PanelAnchorType.Left;
                        case anchor.MAX_SIDE: return PanelAnchorType.Right;
                        default: return PanelAnchorType.Custom;
                    }
                }
            }

            #endregion

            #region Size

            public virtual void InitSize()
            {
                // Side panels get a fixed width of PanelWidth; Full and Custom panels keep their
                // DesignSize.
                var animation = PanelAnchorX;
                switch (animation)
                {
                    case PanelAnchorType.Left: DesignSize.x = PanelWidth; break;
                    case PanelAnchorType.Right: DesignSize.x = PanelWidth; break;
                }
            }

            #endregion
            #region Animation

            public virtual void UpdateAppearanceProgress(float animationState)
            {
                var animatingType = PanelAnchorX;

                var s = PanelWidth;
                switch (animatingType)
                {
                    // Moves the edge outward by the unfinished part of the width: at progress 0
                    // the border is -PanelWidth, just outside the anchor, and at 1 it is 0. For
                    // example, progress 0.5 with width 320 gives -160.
                    case PanelAnchorType.Left: BorderMin.x = (animationState - 1) * s; break;
                    case PanelAnchorType.Right: BorderMax.x = (animationState - 1) * s; break;
                    // A stretched panel does not move; it fades through alpha instead.
                    case PanelAnchorType.Full: alpha = animationState; break;
                }
            }

            public virtual bool NeedRedraw(float animationState)
            {
                var animatingType = PanelAnchorX;
                switch (animatingType)
                {
                    case PanelAnchorType.Left:
                    case PanelAnchorType.Right:
                    case PanelAnchorType.Full:
                        return false;
                }

                // Only Custom panels report that they need a redraw.
                return true;
            }

            public virtual void InitAppearance()
            {
                // Applies progress 0, so the panel starts hidden off its edge or fully transparent
                // before opening.
                UpdateAppearanceProgress(CLOSED);
            }

            public static float PanelWidth
            {
                get
                {
                    // Compares the default width in pixels with two thirds of the screen. At scale
                    // 2 on a 900-pixel screen, 320*2 = 640 exceeds 600, so the width becomes 900/2
                    // = 450 points, truncated to an integer. On a 1200-pixel screen it stays 320.
                    float scale = Utils.PixelScale(0);
                    if (defaultSize * scale > Screen.width * fullScreenKoef)
                        return (int)(Screen.width / scale);
                    else
                        return defaultSize;
                }
            }

            #endregion

            #region MonoBehaviour

            public virtual void OnDestroy()
            {
                // empty default implementation
            }

            #endregion
        }
    }
}
