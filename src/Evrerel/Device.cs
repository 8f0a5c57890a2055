/*
 * Exposes static device facts, most computed on first read and cached in nullable or sentinel
 * fields: platform name, a tablet check based on screen size in inches, dpi, model-prefix checks
 * and a quality level. Quality returns DynamicQuality whenever it is not -1, and otherwise a
 * cached computed value. Setting DynamicQuality to a new value raises OnQualityChanged. The class
 * also builds a text description of the hardware, app version and languages.
 */
using System;
using System.Text;
using UnityEngine;

namespace Evrerel
{
	public static class Device
	{
		public static event Action OnQualityChanged;
		
		private static int? _quality = null;
		private static string _platformName = null;
		private static bool? _isTablet = null;

		private static int dynamicQuality = -1;
		public static int DynamicQuality
		{
			get { return dynamicQuality; }
			set
			{
				// Only a real change raises the event; assigning -1 makes Quality fall back to the
				// computed value.
				if (dynamicQuality != value)
				{
					dynamicQuality = value;

					if (OnQualityChanged != null)
					{
						OnQualityChanged();
					}
				}
			}
		}
	
		public static int Quality
		{
			get
			{
				if (dynamicQuality != -1) return dynamicQuality;
				// ComputeQuality goes through ComputeAndroidQuality, which returns 100, so Quality
				// is 100 unless DynamicQuality is set.
				if (_quality == null) _quality = ComputeQuality ();
				return _quality.Value;
			}
		}
		
		public static string Model
		{
			get { return SystemInfo.deviceModel; }
		}



		private static bool IsAtLeast(string model)
		{
			// This uses culture-sensitive string order rather than version order; e.g.
			// "iPhone10,1" sorts before "iPhone9,1" because "1" < "9".
			return Model.CompareTo (model) >= 0;
		}
	


		public static string Name
		{
			get { return Model; }
		}


		public static string PlatformName
		{
			get
			{
				if (_platformName == null)
				{
					// The result is cached; the Windows editor maps to "WSA", and any platform not
					// listed maps to "MacOSX".
					switch (Application.platform)
					{
					case RuntimePlatform.IPhonePlayer:
						_platformName = "iOS";
						break;
					case RuntimePlatform.Android:
						_platformName = "Android";
						break;
					case RuntimePlatform.WindowsEditor:
					case RuntimePlatform.WSAPlayerX86:
					case RuntimePlatform.WSAPlayerX64:
					case RuntimePlatform.WSAPlayerARM:
						_platformName = "WSA";
						break;
					case RuntimePlatform.WP8Player:
						_platformName = "WP8";
						break;
					default:
						_platformName = "MacOSX";
						break;
					}
				}
				return _platformName;
			}
		}
		
		public static bool IsTablet
		{
			get
			{
				if (_isTablet == null)
				{
					// The shorter screen side divided by dpi gives inches, and more than 4.7
					// counts as a tablet; e.g. 1536/264 ≈ 5.8 is a tablet and 750/326 ≈ 2.3 is
					// not. A dpi of 0 gives false.
					_isTablet = dpi != 0.0f ? Mathf.Min(Screen.width, Screen.height) / dpi > 4.7f : false;
				}
				return _isTablet.Value;
			}
		}
		
		public static bool IsPortrait
		{
			get { return Screen.height > Screen.width; }
		}
		
		public static float Aspect
		{
			// Height over width of the main display's native resolution; e.g. 2436/1125 ≈ 2.17.
			get { return (float)Display.main.systemHeight / (float)Display.main.systemWidth; }
		}
		
		private static float _dpi = -1;
		public static float dpi
		{
			get
			{
				// -1 marks the value as not yet read, so Screen.dpi is read only once.
				if (_dpi == -1)
				{
					_dpi = Screen.dpi;
				}
				return _dpi;
			}
		}
		
		public static string ToString()
		{
			// Reading Quality and IsTablet here fills their caches as a side effect.
			return string.Format("[Device:\nModel: {0}\nName: {1}\nQuality: {2}\nIsTablet: {3}\nAspect: {4}\nDPI: {5}]", Model, Name, Quality, IsTablet, Aspect, dpi);
		}
		
		private static int ComputeQuality()
		{
			return ComputeAndroidQuality ();
		}

		private static float ComputeIOSDPI()
		{
			return Screen.dpi;
		}

    private static bool? isIpad = null;
    public static bool IsIpad {
      get {
        if (isIpad == null) {
          isIpad = Device.Model.StartsWith ("iPad");
        }
        return isIpad.Value;
      }
    }

    private static bool? isIpad3 = null;
    public static bool IsIpad3 {
      get {
        if (isIpad3 == null) {
          // Matches only iPad3,1 to iPad3,3; other iPad3 identifiers give false.
          isIpad3 = Device.Model.StartsWith ("iPad3,1") || Device.Model.StartsWith ("iPad3,2") || Device.Model.StartsWith ("iPad3,3");
        }
        return isIpad3.Value;
      }
    }

    public static bool IsInSplitMode {
      get {
        return false;
      }
    }

		private static int ComputeIOSQuality()
		{
			// Checks run from the highest tier down and return on the first matching prefix; e.g.
			// "iPhone5,2" gives 5, "iPad3,4" gives 4, and any unlisted model gives 100.
			if (Device.Model.StartsWith("iPhone6") ||
				Device.Model.StartsWith("iPad4"))
				return 6;
			
			if (Device.Model.StartsWith("iPhone5"))
				return 5;
			if (Device.Model.StartsWith("iPhone4") ||
				Device.Model.StartsWith("iPad2") || 
				Device.Model.StartsWith("iPad3") ||
				Device.Model.StartsWith("iPod5"))
				return 4;
			
			if (Device.Model.StartsWith("iPhone3") ||
				Device.Model.StartsWith("iPad1") ||
				Device.Model.StartsWith("iPod4"))
				return 3;
			
			if (Device.Model.StartsWith("iPhone2") ||
				Device.Model.StartsWith("iPod3"))
				return 2;
			
			if (Device.Model.StartsWith("iPhone1") ||
				Device.Model.StartsWith("iPod2") ||
				Device.Model.StartsWith("iPod1"))
				return 1;
			
			return 100;
		}
		
		private static int ComputeAndroidQuality()
		{
			return 100;
		}
		



		public static bool Is12HourFormat
		{
			get
			{	
				// Every read creates a new Java plugin object and negates its Is24HourFormat
				// result; AndroidJavaObject needs the Android runtime.
				AndroidJavaObject amDate = new AndroidJavaObject("com.renranix.plugin.AmPlugin");
				return !amDate.Call<bool>("Is24HourFormat");
			}
		}
		
    public static string GetDeviceDescription ()
    {
      string appVersion = GetVersionString ();
			
      StringBuilder builder = new StringBuilder();
			
      builder.AppendFormat("{0}: {1}\n", "OS", SystemInfo.operatingSystem);
      builder.AppendFormat("{0}: {1}\n", "Model", SystemInfo.deviceModel);
			builder.AppendFormat("{0}: {1}\n", "Version ", appVersion);
			builder.AppendFormat("{0}: {1}\n", "System Memory Size", SystemInfo.systemMemorySize);
			builder.AppendFormat("{0}: {1}\n", "Graphics Memory Size", SystemInfo.graphicsMemorySize);
			builder.AppendFormat("{0}: {1}\n", "Graphics Device ID", SystemInfo.graphicsDeviceID);
			builder.AppendFormat("{0}: {1}\n", "Graphics Device Vendor ID", SystemInfo.graphicsDeviceVendorID);
			builder.AppendFormat("{0}: {1}\n", "Graphics API Version", SystemInfo.graphicsDeviceVersion);
			builder.AppendFormat("{0}: {1}\n", "Graphics PixelFillrate", SystemInfo.graphicsPixelFillrate);
			builder.AppendFormat("{0}: {1}\n", "Graphics ShaderLevel", SystemInfo.graphicsShaderLevel);
			builder.AppendFormat("{0}: {1}\n", "Graphics ComputeShaders", SystemInfo.supportsComputeShaders);
			builder.AppendFormat("{0}: {1}\n", "Graphics RenderTextures", SystemInfo.supportsRenderTextures);
			builder.AppendFormat("{0}: {1}\n", "ProcessorType", SystemInfo.processorType);
			builder.AppendFormat("{0}: {1}\n", "ProcessorCount", SystemInfo.processorCount);
			builder.AppendFormat("{0}: {1}\n", "Accelerometer", SystemInfo.supportsAccelerometer ? "Yes" : "No");
			builder.AppendFormat("{0}: {1}\n", "Gyroscope", SystemInfo.supportsGyroscope ? "Yes" : "No");
			builder.AppendFormat("{0}: {1}\n", "Location Service", SystemInfo.supportsLocationService ? "Yes" : "No");
			// Language lines are added only when a value is set.
			if (Localization.activeLanguage != null) builder.AppendFormat("{0}: {1}\n", "Active Language", Localization.activeLanguage);
			if (Localization.systemLanguage != null) builder.AppendFormat("{0}: {1}\n", "System Language", Localization.systemLanguage);

			return builder.ToString();
    }
    public static string GetVersionString()
		{
			// Bundle id, version and hash joined by single spaces.
			return string.Format ("{0} {1} {2}", Versions.BundleId, Versions.Version, Versions.GitHash);
    }
  }
}
