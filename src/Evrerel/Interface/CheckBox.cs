/*
 * A Button that flips a boolean on each click and shows one of its child controls named "off" or
 * "on" to match. The state is flipped before base.OnClick, so an OnButtonClick handler reading
 * GetOn already sees the new value. Awake sets the mouseControl field directly. Since Unity runs
 * Awake before OnEnable, the registration in OnEnable picks it up.
 */
using UnityEngine;

namespace Evrerel.Interface
{
	public class CheckBox : Button
	{
		protected bool On = false;
		protected Control off, on;

        public CheckBox()
            : base()
        {
        }

		public override void Awake()
		{
			base.Awake();
			
			Transform trOff = transform.Find("off");
			if (trOff != null)
				off = trOff.GetComponent<Control>();
			Transform trOn = transform.Find("on");
			if (trOn != null)
				on = trOn.GetComponent<Control>();
			
			// Every checkbox starts unchecked after Awake.
			SetOn(false);

            mouseControl = true;
		}

		public override void OnClick(Vector2 pos)
		{
			SetOn(!On);
            
			base.OnClick(pos);
		}

        public bool GetOn()
        {
            return On;
        }
		
		public virtual void SetOn(bool val)
		{
			On = val;
			if (off != null)
				off.SetActive(!val);
			if (on != null)
				on.SetActive(val);
		}		

	}
}
