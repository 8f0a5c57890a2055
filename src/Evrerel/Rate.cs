/*
 * A star-rating alert: stars fill up to the one tapped. OK reports the result through whichever
 * callback is set, and Cancel reports Ignore and zero before closing.
 */
using UnityEngine;
using System;
using System.Linq;

using Evrerel.Service;

namespace Evrerel
{
    namespace Interface
    {
        public class Rate : Alert
        {
			public Action<RateNotificationCenter.UserActionType> OnSubmit;
            public Action<int> OnSubmitWithValue;
            public CheckBox[] stars = new CheckBox[0];

            public Rate() : base() { }

            public override void Awake()
            {
                base.Awake();
                if (null != buttonOk)
                {
                    buttonOk.OnButtonClick = (button) =>
                    {
						SubmitResult();
                        Close();
                    };
                }
                
                if (null != buttonCancel)
                {
					buttonCancel.OnButtonClick = (button) =>
					{
						if (OnSubmit != null)
							OnSubmit(RateNotificationCenter.UserActionType.Ignore);
                        if (OnSubmitWithValue != null)
                            OnSubmitWithValue(0);
                        Close();
                    };
                }

            }

			private void Start() 
			{
				foreach (CheckBox star in stars) {
					star.SetOn(true);
					// Every star starts filled and sends its clicks to ChangeStarsState.
					star.OnButtonClick = ChangeStarsState;
				}
			}
				
			private void ChangeStarsState(Button who) 
			{
				bool fill = false;
				foreach (CheckBox star in stars)
				{
					star.SetOn(!fill);
					// Stars up to and including the tapped one are turned on and the rest off;
					// with five stars, tapping the third gives on, on, on, off, off.
					fill |= star == who;
				}
			}

			private void SubmitResult() 
			{
				if (OnSubmit != null) 
				{
					CheckBox firstStar = stars.FirstOrDefault();
					if (null == firstStar || !firstStar.GetOn())
					{
						OnSubmit(RateNotificationCenter.UserActionType.Ignore);
						return;
					}
					else {
						// With more than two stars the second-to-last one decides between Like and
						// Feedback, so with five stars a rating of four or five is Like and one to
						// three is Feedback.
						CheckBox lastMinusTheOne = stars.Length > 2 ? stars[stars.Length-2] : stars.LastOrDefault();
						if (null != lastMinusTheOne && lastMinusTheOne.GetOn())
						{
							OnSubmit(RateNotificationCenter.UserActionType.Like);
							return;
						}
						else
						{
							OnSubmit(RateNotificationCenter.UserActionType.Feedback);
							return;
						}
                    }
				}

                // Reached only when OnSubmit is null, since every OnSubmit branch above returns;
                // the value reported is the count of filled stars.
                if (OnSubmitWithValue != null)
                {
                    int count = 0;
                    foreach (CheckBox star in stars)
                    {
                        if (star != null && star.GetOn())
                            count++;
                    }
                    OnSubmitWithValue(count);
                }
            }


        }

    }

}
