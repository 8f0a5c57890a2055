/*
 * Shows a dialog box with an optional title, a message and up to two buttons. Clicking either
 * button reports that button's GameObject name through OnAlert and then closes the panel. Awake
 * records the starting sizes of the title, the box and the text's bottom border. UpdateLayout uses
 * these as fixed baselines each time it resizes the box to fit the text. Until Awake has run, the
 * Title and Text setters only store text, and the layout catches up at the end of Awake.
 */
using System;
using UnityEngine;

namespace Evrerel.Interface
{
    public class Alert : Panel
    {
        /// <summary>
        /// Gets the clicked button's GameObject name and runs before Close, so a handler still sees
        /// the panel open.
        /// </summary>
        public Action<string> OnAlert;

        public SpriteText alertTitle;
        public SpriteText alertText;
        public Button buttonOk;
        public SpriteText buttonOkCaption;
        public Button buttonCancel;
        public SpriteText buttonCancelCaption;
        public Control boxControl;
        public Control titleControl;
        public Control messageControl;
        public float noTitleBorder = 10f;

        /// <summary>
        /// These three values are baselines. UpdateLayout assigns from them instead of adding to
        /// the live values, so calling it repeatedly never accumulates border or height changes.
        /// </summary>
        protected Vector2 initialTitleDesignSize;
        protected Vector2 initialBoxDesignSize;
        protected Vector2 initialTextBorderMax;
        /// <summary>
        /// Holds the last animation state passed to UpdateAppearanceProgress.
        /// </summary>
        protected float _appearanceProgress;

        /// <summary>
        /// Makes UpdateLayout do nothing until the baselines below have been captured.
        /// </summary>
        protected bool awakeComplete;

        public override void Awake()
        {
            base.Awake();

            if (buttonOk != null)
                buttonOk.OnButtonClick = btn => 
                {
                    if (OnAlert != null) OnAlert(buttonOk.name);
                    Close();
                };
            if (buttonCancel != null)
                buttonCancel.OnButtonClick = btn =>
                {
                    if (OnAlert != null) OnAlert(buttonCancel.name);
                    Close();
                };

            // These snapshots must come before UpdateLayout, because UpdateLayout overwrites
            // boxControl.DesignSize.y and alertText.BorderMax.y.
            initialTitleDesignSize = titleControl.DesignSize;
            initialBoxDesignSize = boxControl.DesignSize;
            initialTextBorderMax = alertText.BorderMax;
            awakeComplete = true;

            UpdateLayout();
        }

        public override void WillOpen()
        {
            base.WillOpen();
            // Lays the panel out against its parent control so sizes are current when it appears.
            Layout(get_parent());
        }

        public string Title
        {
            get
            {
                return alertTitle == null ? null : alertTitle.Text;
            }

            set
            {
                if (alertTitle != null)
                {
                    // A null title becomes an empty string, which UpdateLayout treats as no title
                    // and hides titleControl.
                    alertTitle.Text = !string.IsNullOrEmpty(value) ? value : string.Empty;
                    UpdateLayout();
                }
            }
        }

        public string Text
        {
            get
            {
                return alertText == null ? null : alertText.Text;
            }

            set
            {
                if (alertText != null)
                {
                    alertText.Text = value;
                    UpdateLayout();
                }
            }
        }

        public string OkTitle
        {
            get
            {
                return buttonOkCaption == null ? null : buttonOkCaption.Text;
            }

            set
            {
                if (buttonOkCaption != null)
                {
                    buttonOkCaption.Text = value;
                    // Centres a lone OK button by giving it equal side margins. With PixelScale 1,
                    // a box width of 300, a measured caption width of 87 and caption borders of 10
                    // and 10: EvenSize turns 87 into 88, and each margin is floor((300 - 108) / 2)
                    // = 96.
                    if (buttonCancel == null)
                    {
                        float width = EvenSize(WholePixel(buttonOkCaption.GetTextWidth(buttonOkCaption.Text)));
                        buttonOk.BorderMax.x = buttonOk.BorderMin.x = Mathf.Floor(
                            (boxControl.DesignSize.x - (width + buttonOkCaption.BorderMin.x + buttonOkCaption.BorderMax.x)) * 0.5f);
                    }
                }
            }
        }

        public string CancelTitle
        {
            get
            {
                return buttonCancelCaption == null ? null : buttonCancelCaption.Text;
            }

            set
            {
                if (buttonCancelCaption != null)
                {
                    buttonCancelCaption.Text = value;
                    // Centres a lone Cancel button the same way as OkTitle does for OK.
                    if (buttonOk == null)
                    {
                        float width = EvenSize(WholePixel(buttonCancelCaption.GetTextWidth(buttonCancelCaption.Text)));
                        buttonCancel.BorderMax.x = buttonCancel.BorderMin.x = Mathf.Floor(
                            (boxControl.DesignSize.x - (width + buttonCancelCaption.BorderMin.x + buttonCancelCaption.BorderMax.x)) * 0.5f);
                    }
                }
            }
        }


        /// <summary>
        /// Hides the title when it is empty and moves the message area up to fill the space. If
        /// there is text, it gives the text its available height and adds noTitleBorder to the
        /// bottom border when there is no title. For example, a baseline of 20 with the default
        /// border gives 30. It then measures the text at the box width and sets the box height to
        /// title + text + text borders.
        /// </summary>
        protected void UpdateLayout()
        {
            if (!awakeComplete) return;

            bool hasTitle = !string.IsNullOrEmpty(alertTitle.Text);
            titleControl.SetActive(hasTitle);

            messageControl.BorderMax.y = (!hasTitle) ? 0 : initialTitleDesignSize.y;

            // With empty text the box keeps whatever height it had before.
            if (!string.IsNullOrEmpty(Text))
            {
                float textHeight = WholePixel(initialBoxDesignSize.y - (!hasTitle ? noTitleBorder : titleControl.DesignSize.y) - alertText.BorderMin.y);
                alertText.BorderMax.y = initialTextBorderMax.y + (!hasTitle ? noTitleBorder : 0);
                alertText.SetExpectedWidthAndHeight(WholePixel(boxControl.DesignSize.x - alertText.BorderMax.x - alertText.BorderMin.x), textHeight);

                // Reads alertText.DesignSize.y after the measuring call above.
                float height = (!hasTitle ? 0 : titleControl.DesignSize.y) + alertText.DesignSize.y + alertText.BorderMin.y + alertText.BorderMax.y;
                boxControl.DesignSize.y = WholePixel(height);
            }
        }

        
        /// <summary>
        /// Always true, so the panel redraws on every animation step.
        /// </summary>
        public override bool NeedRedraw(float animationState)
        {
            return true;
        }

        public override void UpdateAppearanceProgress(float animationState)
        {
            _appearanceProgress = animationState;
        }

        
    }
}
