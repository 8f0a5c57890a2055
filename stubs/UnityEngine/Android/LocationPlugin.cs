// Stand-in for com.renranix.location.LocationPlugin: the phone's location is the setting STUB_LOCATION ("lat,lon"); none when unset.
using System.Globalization;

namespace UnityEngine.Java
{
    [JavaClass("com.renranix.location.LocationPlugin")]
    internal class LocationPlugin
    {
        private static LocationPlugin instance;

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
            return Location().Length == 2;
        }

        public double GetLatitude()
        {
            return double.Parse(Location()[0], CultureInfo.InvariantCulture);
        }

        public double GetLongitude()
        {
            return double.Parse(Location()[1], CultureInfo.InvariantCulture);
        }

        // Read at each call: the phone's provider may have a fix later than when the plug-in started.
        private static string[] Location()
        {
            return AndroidBridge.Setting("STUB_LOCATION", "").Split(',');
        }

        // The setting gives no altitude; Android's Location answers 0 when it has none.
        public double GetAltitude()
        {
            return 0;
        }
    }
}
