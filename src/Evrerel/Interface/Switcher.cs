using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Interface
{
    /// <summary>
    /// Two-state button that slides between an off and an on child button; the state can be toggled
    /// by click or by a horizontal swipe.
    /// </summary>
    public class Switcher : Button
    {
        // switcher events
        public delegate void OnSwitcherDelegate(Switcher who, bool on);
        public OnSwitcherDelegate OnSwitcherClick;
        public OnSwitcherDelegate OnSwitcherDown;
        public OnSwitcherDelegate OnStateChanged;
        // true if the switcher is on
        bool On = false;
        // button which is visible when the switcher is off
        [SerializeField]
        private Button offButton = null;
        // button which is visible when the switcher is on
        [SerializeField]
        private Button onButton = null;
        // animation
        AnimatedFloat switcherAnimation = new AnimatedFloat();
        // normal state info (needed to calculate action area)
        private Sprite9 normalState;


        /// <summary>
        /// Falls back to child objects named "off" and "on" when the serialized buttons are left
        /// empty; either may stay null and every later use checks for that.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            // find the buttons
            if (offButton == null)
            {
                Transform t = transform.Find("off");
                if (t != null)
                    this.offButton = t.GetComponent<Button>();
            }
            if (onButton == null)
            {
                Transform t = transform.Find("on");
                if (t != null)
                    this.onButton = t.GetComponent<Button>();
            }
            // get the initial state info
            this.normalState = normal.gameObject.GetComponent<Sprite9>();
            // set the click event
            this.OnButtonClick = (Button button) => UserSetOn(!this.On, true);
            // Lets the base button react to mouse input as well as touch.
            this.mouseControl = true;
        }

        // swicther pressed
        public override void OnBegin(Vector2 pos)
        {
            base.OnBegin(pos);
            // change the visibility of the buttons
            if (this.offButton != null)
                this.offButton.SetPressed(true);
            if (this.onButton != null)
                this.onButton.SetPressed(true);
            // run the event
            if (this.OnSwitcherDown != null)
                OnSwitcherDown(this, this.On);
        }
        // switcher released
        public override void OnEnd()
        {
            base.OnEnd();
            // change the visibility of the buttons
            if (this.offButton != null)
                this.offButton.SetPressed(false);
            if (this.onButton != null)
                this.onButton.SetPressed(false);
            // run the event
            if (this.OnSwitcherClick != null)
                OnSwitcherClick(this, this.On);
        }


        // switcher state
        public bool GetOn() { return On; }
        // setting the switcher state by the player, with possible state changed event invocation
        public void UserSetOn(bool val, bool animated)
        {
            // Only UserSetOn fires OnStateChanged, and only when the value actually differs, so
            // programmatic SetOn never raises the event.
            bool oldval = this.On;  // old state
            // do the setting
            SetOn(val, animated);
            // compare old and new state, invoke event if the state has changed
            if (On != oldval && OnStateChanged != null) OnStateChanged(this, On);
        }
        // setting the switcher state programmatically
        public void SetOn(bool val, bool animated)
        {
            On = val;
            // change the visibility of the buttons
            if (offButton != null) offButton.SetActive(!val);
            if (onButton != null) onButton.SetActive(val);
            // animate
            float newon = val ? 1 : 0;
            // A zero duration means the unanimated path still goes through the animation, so
            // OnLayout reads the final value the same way in both cases.
            switcherAnimation.StartAnimation(newon, switcherAnimation.Current, Curve.NonLinear, animated ? 0.25f : 0);
        }

        #region Dragging

        // the switcher is scrollable
        public override bool IsScrollable()
        {
            return true;
        }
        // detect horizontal swipes
        public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime)
        {
            // Swipe speed is in x units per second; anything at or below 10 either way is ignored,
            // and a zero deltaTime is skipped to avoid dividing by zero.
            if ((deltaTime != 0) && (Mathf.Abs(deltaPos.x / deltaTime) > 10))
                UserSetOn(deltaPos.x / deltaTime > 10, true);
        }

        #endregion Dragging


        #region Layout

        // on layout animate the buttons
        public override void OnLayout()
        {
            base.OnLayout();
            // get switcher normal state dimentions
            float onoffWidth, openspace;
            Vector2 normalSize = this.normalState.get_size(true);
            // The normal-state sprite width is the track the inner buttons slide along.
            onoffWidth = normalSize.x;
            // calculate allowed space for buttons
            openspace = (size.x / PixelScale - onoffWidth) / 2f;
            // position of buttons
            if (offButton != null)
                offButton.BorderMin.x = openspace + WholePixel(switcherAnimation.Current * (onoffWidth - (offButton.get_expected_size(this, true).x)));
            if (onButton != null)
                onButton.BorderMin.x = openspace + WholePixel(switcherAnimation.Current * (onoffWidth - (onButton.get_expected_size(this, true).x)));
        }

        #endregion Layout

        #region Update

        // advance the switcher animation
        void Update ()
        {
            // The animation only advances while it is running, so an idle switcher does no work
            // per frame.
            if (this.switcherAnimation.Processing)
                this.switcherAnimation.Update(Time.deltaTime);
        }

        #endregion Update
    }
}
