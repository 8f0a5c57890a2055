/*
 * Store button that labels itself by purchase state and animates between states: the label fades
 * out, the border changes, the new state's text and icon are applied, and the label fades back in.
 * Each state's label lives in a dictionary, which Progress, BuyText and OpenText rewrite, and the
 * shown text follows the current state. Update steps the running animation each frame and drops it
 * when it has finished. Clicks are reported with the GameObject's name only when no animation is
 * running.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel;

namespace Evrerel.Interface
{
    public class StoreActionButton : TextButton
    {
        public Action<string> Clicked;

		#region Fields

		private StoreActionButtonState _state;
        private Animator _animator;
        private Dictionary<StoreActionButtonState, string> _texts;

		#endregion

		#region Lifecycle

		public override void Awake()
		{
            base.Awake();
			_texts = new Dictionary<StoreActionButtonState, string>
			{
				{ StoreActionButtonState.Undefined, string.Empty },
				{ StoreActionButtonState.Buy, Localization.Localize("Buy", "store") },
				{ StoreActionButtonState.Download, Localization.Localize("Download", "store") },
				{ StoreActionButtonState.Open, Localization.Localize("Open", "store") },
				{ StoreActionButtonState.Pause, Localization.Localize("Pause", "store") },
				{ StoreActionButtonState.Wait, string.Empty },
            };

			OnButtonClick = _ => OnClick();
            State = StoreActionButtonState.Undefined;
        }

		private void Update()
		{
			if (IsAnimating)
			{
				_animator.Update(Time.deltaTime);
				if (_animator.HasEnded)
				{
					_animator = null;
				}
			}
        }		//Update

        #endregion

        public StoreActionButtonState State
		{
			get
			{
				return _state;
            }
			private set
			{
				_state = value;
				Text = GetText(State);
            }
        }

        public void SetState(StoreActionButtonState newState, bool immediately)
		{
            // An inactive button switches immediately, since Unity does not call Update on
            // inactive objects and the animation would never advance.
            SwitchState(State, newState, immediately || !gameObject.activeInHierarchy);
		}

		public float Progress 
		{
			set
			{
				// Labels are rewritten during a transition too, so the state it ends in shows the
				// last progress. For example, a value of 0.456 shows as " (46%)".
				var percantage = Mathf.RoundToInt(value * 100);
				var progress = string.Format(" ({0}%)", percantage);

				SetText(StoreActionButtonState.Download,
				         percantage == 100 ? Localization.Localize("Extracting", "store") : Localization.Localize("Pause", "store") + progress);

				SetText(StoreActionButtonState.Pause,
				        percantage == 0 ? Localization.Localize("Install", "store") : percantage == 100 ? Localization.Localize("Extract", "store") : Localization.Localize("Resume", "store") + progress);
			}
		}

		public string BuyText
		{
			get 
			{
				return GetText(StoreActionButtonState.Buy);
			}
			set
			{
				SetText(StoreActionButtonState.Buy, value);
			}
		}

		public string OpenText
		{
			get 
			{
				return GetText(StoreActionButtonState.Open);
			}
			set
			{
				SetText(StoreActionButtonState.Open, value);
			}
		}

		private void OnClick()
		{
            if (Clicked != null && !IsAnimating)
            {
				Clicked(name);
            }
		}

        private void SwitchState(StoreActionButtonState fromState, StoreActionButtonState toState, bool immediately)
		{
            // A switch to the same state still rebuilds the animation if one is running,
            // restarting it from the current alpha and width.
            if (fromState == toState && !IsAnimating)
            {
                return;
            }

			Debug.Log(string.Format("{0} -> {1} ({2})", fromState, toState, immediately));

			if(immediately)
			{
				_animator = null;
				State = toState;
				TextAlpha = 1;
				BorderAlpha = State == StoreActionButtonState.Wait ? 0 : 1;
				// The icon shows only in the Buy state, and only when UnlockMode is not Buy.
				IsIconActive = UnlockMode != UnlockMode.Buy && State == StoreActionButtonState.Buy;
				Width = GetDesiredWidth(toState);
			}
			else
			{
                // Lerp speed 10 makes each full fade between 1 and 0 take 0.1 seconds; a partly
                // faded label starts from its current alpha.
                _animator = Animator.Queue(
                    Animator.Lerp(TextAlpha, 0, 10, x => TextAlpha = x),
                    GetBorderAnimator(fromState, toState),
                    Animator.Single(() =>
                    {
                        State = toState;
                        IsIconActive = UnlockMode != UnlockMode.Buy && State == StoreActionButtonState.Buy;
                        // Alpha is held at 0 so the new label stays hidden until the fade-in step.
                        TextAlpha = 0;
                    }),
                    Animator.Lerp(0, 1, 10, x => TextAlpha = x)
                );
			}
		}
		
		private Animator GetBorderAnimator(StoreActionButtonState fromState, StoreActionButtonState toState)
		{
			// Entering Wait fades the border out and keeps the width; leaving Wait jumps to the
			// new width while the border is still hidden, then fades the border in.
			if (toState == StoreActionButtonState.Wait)
			{
				return Animator.Lerp(1, 0, 10, x => BorderAlpha = x);
			}
			
			if (fromState == StoreActionButtonState.Wait)
			{
				return Animator.Queue(
					Animator.Single(() => Width = GetDesiredWidth(toState)),
					Animator.Lerp(0, 1, 10, x => BorderAlpha = x)
				);
			}
			
			// Otherwise the width slides at 100 units per second, so going from 80 to 120 takes
			// 0.4 seconds.
			return Animator.Lerp(Width, GetDesiredWidth(toState), 100, x => Width = x);
		}

		private bool HasIconForState(StoreActionButtonState state)
		{
			return HasIcon && state == StoreActionButtonState.Buy;
		}

		private string GetText(StoreActionButtonState state)
		{
			return _texts[state];
		}

		private float GetDesiredWidth(StoreActionButtonState state)
		{
			return GetDesiredWidth(GetText(state), HasIconForState(state));
		}

		private void SetText(StoreActionButtonState state, string value)
		{
			// A label change for the current state is shown at once; changes for other states wait
			// until that state is entered.
			_texts[state] = value;
			if (state == State)
			{
				Text = value;
			}
		}

		private bool IsAnimating
		{
			get
			{
				return _animator != null;
			}
		}
	} //StoreActionButton
} //Evrerel.Interface
