/*
 * Holds a geographic point (degrees and meters) tagged as a default, user-entered or GPS position.
 * Static Distance gives an approximate flat-plane distance in meters, and the ToString methods
 * format coordinates as degrees and minutes, optionally with seconds, plus a localized hemisphere
 * letter.
 */
using System;
using Evrerel.MathLib;

namespace Evrerel
{
    public sealed class Location
    {
        public enum Type
        {
            Default,
            User,
            GPS
        }

        public int    id       { get; set; }
        public string Name     { get; set; }
        public string Search   { get; set; }
        public string TimeZone { get; set; }
        public string Country  { get; set; }

        public double Latitude  { get; set; }
        public double Longitude { get; set; }
        public double Altitude  { get; set; }
        public Type   type      { get; set; }

        /// <summary>
        /// Equatorial and polar radii in meters; times pi over 180 they give meters per degree,
        /// about 111319.5 along the equator and 110946.3 along a meridian.
        /// </summary>
        private static readonly double equatorRadius = 6378137;
        private static readonly double verticalRadius = 6356752.3141;

        private static readonly double metersInEquatorGradus  = equatorRadius * Math.PI / 180;
        private static readonly double metersInMeridianGradus = verticalRadius * Math.PI / 180;

        /// <summary>
        /// Fixed fallback coordinates tagged Type.Default; every constructor sets id to -1.
        /// </summary>
        public Location()
        {
            Latitude = 55;
            Longitude = 83;
            Altitude = 150;
            type = Type.Default;
            id = -1;
        }
        public Location(double latitude, double longitude, double altitude)
            : this(latitude, longitude, altitude, Type.User)
        {

        }
        public Location(double latitude, double longitude, double altitude, Type locationType)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
            type = locationType;
            id = -1;
        }
        public double Distance(Location that)
        {
            return Distance(this, that);
        }
        /// <summary>
        /// Treats the east-west and north-south offsets as perpendicular legs, scaling longitude by
        /// the cosine of whichever latitude is farther from the equator, so the east-west leg is
        /// the shorter one. Example: two points on latitude 0, one degree of longitude apart, give
        /// about 111319 m.
        /// </summary>
        public static double Distance(Location loc1, Location loc2)
        {
            // Wraps the offset into -180..180 so the shorter way round is used: 350 becomes -10,
            // and -350 (C# remainder keeps the sign) becomes 10.
            double dLongitude = (loc2.Longitude - loc1.Longitude) % 360;
            if (dLongitude > 180)
                dLongitude -= 360;
            else if (dLongitude < -180)
                dLongitude += 360;

            double latitude1 = Mathfx.Clamp(loc1.Latitude, -90, 90);
            double latitude2 = Mathfx.Clamp(loc2.Latitude, -90, 90);

            double dLatitude = (latitude2 - latitude1) * metersInMeridianGradus;

            double destinationLatitude = Math.Abs(latitude1) > Math.Abs(latitude2) ? latitude1 : latitude2;

            double sideCoef = Math.Cos(destinationLatitude * UnityEngine.Mathf.Deg2Rad);
            dLongitude *= sideCoef * metersInEquatorGradus;

            return Math.Sqrt(dLongitude * dLongitude + dLatitude * dLatitude);
        }

        /// <summary>
        /// Negative values flip sign and take the negative suffix; values above 180 fold to 360
        /// minus the value, so 190 prints as 170 W. Minutes and seconds are truncated and printed
        /// as two digits via /10 and %10, e.g. 55.5 gives 55° 30'.
        /// </summary>
        private string ToStringCoordinate(double coordinate, string positive, string negative, bool isLong)
        {
            string end = positive;
            if (coordinate < 0)
            {
                coordinate = -coordinate;
                end = negative;
            }

            if (coordinate > 180)
            {
                coordinate = 360 - coordinate;
                end = negative;
            }

            int degree = (int)coordinate;
            coordinate -= degree;
            coordinate *= 60;
            int minute = (int)coordinate;
            coordinate -= minute;
            coordinate *= 60;
            int second = (int)coordinate;

            if (isLong)
                return degree + "° " + minute / 10 + "" + minute % 10 + "' " + second / 10 + "" + second % 10 + "''" + Localization.Localize(end);
            else
                return degree + "° " + minute / 10 + "" + minute % 10 + "'" + Localization.Localize(end);
        }
        public string ToStringLatitude(bool isLong)
        {
            return ToStringCoordinate(Latitude, "N", "S", isLong);
        }
        public string ToStringLongitude(bool isLong)
        {
            return ToStringCoordinate(Longitude, "E", "W", isLong);
        }
        public string ToString(bool isLong)
        {
            return ToStringLatitude(isLong) + " " + ToStringLongitude(isLong);
        }

        #region Object
        public override string ToString()
        {
            return ToString(false);
        }
        #endregion
    }
}
