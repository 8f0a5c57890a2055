/*
 * Shows a speech-recognition status panel whose message and controls follow a state supplied from
 * outside. Awake builds localized texts for every state and wires the OK button to Close. WillOpen
 * marks the panel open and lays it out. Each OnLayout asks stateDelegate for the current state and
 * sets the message from it. In Listen and Process it shows the voice image; in other states it
 * shows the OK button. On Finishing it closes itself once per opening. Close reports through
 * OnAlert before the base panel closes.
 */
using System;
using System.Collections.Generic;


namespace Evrerel.Interface
{
    public class SpeechRecognitionAlert : Panel
    {
        /// <summary>
        /// Maps each state to its localized message; Finishing reuses the processing text. It is
        /// filled in Awake, so OnLayout depends on Awake having run.
        /// </summary>
        private Dictionary<SpeechRecognitionAlert.SpeechAlertState, string> _texts;

        /// <summary>
        /// Polled on every OnLayout to learn the current state; it is invoked without a null check,
        /// so it must be assigned before the first layout.
        /// </summary>
        public SpeechRecognitionAlert.RecognitionStateDelegate stateDelegate;

        /// <summary>
        /// Invoked from Close with the OK button's name, both for a button press and for the
        /// automatic close on Finishing.
        /// </summary>
        public Action<string> OnAlert;

        public SpriteText alertText;
        public Button buttonOk;
        public SpriteText buttonOkCaption;
        public Control boxControl;
        public Control voiceImage;
        protected float _appearanceProgress;
        protected bool awakeComplete;

        /// <summary>
        /// Starts true and is cleared by WillOpen; OnLayout sets it again when it auto-closes on
        /// Finishing, so that close happens only once per opening and the button and image stop
        /// being toggled afterwards.
        /// </summary>
        private bool hasClosed = true;

        public SpeechRecognitionAlert()
        {
        }

        public override void Awake()
        {
            base.Awake();
            this._texts = new Dictionary<SpeechRecognitionAlert.SpeechAlertState, string>()
            {
                { SpeechAlertState.Listen, Localization.Localize("SPEECH_RECOGNITION_LISTENING") },
                { SpeechAlertState.Process, Localization.Localize("SPEECH_RECOGNITION_PROCESSING") },
                { SpeechAlertState.PermissionError, Localization.Localize("SPEECH_RECOGNITION_PERMISSION_ERROR") },
                { SpeechAlertState.FinalError, Localization.Localize("SPEECH_RECOGNITION_FINALERROR") },
                { SpeechAlertState.Error, Localization.Localize("SPEECH_RECOGNITION_ERROR") },
                { SpeechAlertState.Unavailable, Localization.Localize("SPEECH_RECOGNITION_UNAVAILABLE") },
                { SpeechAlertState.Finishing, Localization.Localize("SPEECH_RECOGNITION_PROCESSING") }
            };
            // When buttonOk is unassigned, the initial hiding of both the OK button and the voice
            // image is skipped; OnLayout toggles them later per state.
            if (null != this.buttonOk)
            {
                this.buttonOk.OnButtonClick = (o) => { this.Close(); };
                this.buttonOk.SetActive(false);
                this.voiceImage.SetActive(false);
            }
            this.awakeComplete = true;
        }

        public override void WillOpen()
        {
            base.WillOpen();
            this.hasClosed = false;
            base.Layout(this.get_parent());
        }

        public override void Close()
        {
            if (this.OnAlert != null)
                this.OnAlert(this.buttonOk.name);
            base.Close();
        }

        public string Text
        {
            get
            {
                if (null == this.alertText)
                    return null;
                return this.alertText.Text;
            }
            set
            {
                if (null == this.alertText)
                    return;
                this.alertText.Text = value;
            }
        }
        public string OkTitle
        {
            get
            {
                if (null == this.buttonOkCaption)
                    return null;
                return this.buttonOkCaption.Text;
            }
            set
            {
                if (null == this.buttonOkCaption)
                    return;
                this.buttonOkCaption.Text = value;
                // The caption width is rounded by WholePixel and EvenSize before centring.
                float width = this.EvenSize(this.WholePixel(this.buttonOkCaption.GetTextWidth(this.buttonOkCaption.Text)));
                // Centres the button by giving it equal left and right borders of half the box
                // width left over after the text and the caption's own padding. Example: box 300,
                // text 100, caption borders 10 and 10 give floor((300 - 120) * 0.5) = 90 on each
                // side.
                this.buttonOk.BorderMin.x = this.buttonOk.BorderMax.x = UnityEngine.Mathf.Floor((this.boxControl.DesignSize.x - (width + this.buttonOkCaption.BorderMin.x + this.buttonOkCaption.BorderMax.x)) * 0.5f);
            }
        }

        bool stateIsActive(SpeechRecognitionAlert.SpeechAlertState state)
        {
            // Listen and Process count as in progress; OnLayout shows the voice image for them and
            // the OK button for every other state.
            return (state == SpeechAlertState.Listen || state == SpeechAlertState.Process);
        }

        public override void OnLayout()
        {
            SpeechRecognitionAlert.SpeechAlertState currentState = stateDelegate(this);
            if (_texts.ContainsKey(currentState))
                this.Text = this._texts[stateDelegate(this)];
            // Finishing closes the panel without user input; hasClosed guards against closing
            // again on the following layouts.
            if (currentState == SpeechRecognitionAlert.SpeechAlertState.Finishing && !this.hasClosed)
            {
                this.hasClosed = true;
                this.Close();
            }

            if (!this.hasClosed)
            {
                // Exactly one of the OK button and the voice image is visible while the panel is
                // open.
                this.buttonOk.SetActive(!this.stateIsActive(currentState));
                this.voiceImage.SetActive(this.stateIsActive(currentState));
            }
            SearchIndex.Instance.UpdateIndex(100);
            base.OnLayout();
        }

        public override bool NeedRedraw(float animationState)
        {
            return true;
        }

        public override void UpdateAppearanceProgress(float animationState)
        {
            this._appearanceProgress = animationState;
        }

        public enum SpeechAlertState
        {
            Listen,
            Process,
            PermissionError,
            FinalError,
            Error,
            Unavailable,
            Finishing
        }

        public delegate SpeechRecognitionAlert.SpeechAlertState RecognitionStateDelegate(SpeechRecognitionAlert who);
    }
}
