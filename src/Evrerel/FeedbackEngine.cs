/*
 * Feedback uses Haptic for models whose name starts with "iPhone9" and Handheld.Vibrate for every
 * other model.
 */
using System;
using UnityEngine;

namespace Evrerel
{
	public class FeedbackEngine
	{
		public FeedbackEngine ()
		{

		}

		public static void Feedback()
		{
		if (HapticAvailable()) 
				Haptic();
			else Vibrate();

		}

		public static void Prepare()
		{
			if(HapticAvailable())
			{
			}
		}

		public static void Vibrate()
		{
			Handheld.Vibrate ();
	}

		public static void Haptic()
		{
		}

		public static bool HapticAvailable()
	{
			return Device.Model.StartsWith("iPhone9");
		}
}
}
