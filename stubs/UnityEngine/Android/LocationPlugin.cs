// Stand-in for com.renranix.location.LocationPlugin: the phone's location is the setting STUB_LOCATION ("lat,lon"); none when unset.
using System.Globalization;

namespace UnityEngine.Java
{
    [JavaClass("com.renranix.location.LocationPlugin")]
    internal class LocationPlugin
    {
        private static LocationPlugin instance;
        private readonly string[] location = AndroidBridge.Setting("STUB_LOCATION", "").Split(',');

        public static LocationPlugin getInstance(Activity activity, float minDistance)
        {
            if (instance == null)
            {
                instance = new LocationPlugin();
            }
            return instance;
        }

        public bool HasLocation()
        {
            return location.Length == 2;
        }

        public double GetLatitude()
        {
            return double.Parse(location[0], CultureInfo.InvariantCulture);
        }

        public double GetLongitude()
        {
            return double.Parse(location[1], CultureInfo.InvariantCulture);
        }

        public double GetAltitude()
        {
            return 0;
        }
    }
}
