/*
 * Resolves app identifiers against one fixed list of twelve reverse-domain ids. One lookup turns a
 * short app name into its id, and the other accepts an id only if it is on that same list. Both
 * return null for anything unlisted, including null input.
 */
using UnityEngine;
using Evrerel;


namespace Evrerel
{
    public class AppIds
    {
        /// <summary>
        /// Matching is exact and case-sensitive, so a name that differs only in letter case returns
        /// null. Each returned id is the name itself behind one fixed prefix.
        /// </summary>
        public static string AppIdByName(string appName)
        {
            switch (appName) {
                case "StarWalk": return "com.vitotechnology.StarWalk";
                case "StarWalk2": return "com.vitotechnology.StarWalk2";
                case "StarWalk2Free": return "com.vitotechnology.StarWalk2Free";
                case "SolarWalk": return "com.vitotechnology.SolarWalk";
                case "SolarWalkFree": return "com.vitotechnology.SolarWalkFree";
                case "SolarWalk2": return "com.vitotechnology.SolarWalk2";
                case "SolarWalk2Free": return "com.vitotechnology.SolarWalk2Free";
                case "SolarWalkLite": return "com.vitotechnology.SolarWalkLite";
                case "StarWalkKids": return "com.vitotechnology.StarWalkKids";
                case "WhatTheQuote": return "com.vitotechnology.WhatTheQuote";
                case "NextNumbers2": return "com.vitotechnology.NextNumbers2";
                case "SpaceMuseum": return "com.vitotechnology.SpaceMuseum";
            }

            return null;
        }

        /// <summary>
        /// Works as a membership check: a listed id comes back as the same string and anything else
        /// as null, so a non-null result means the id was recognised. Every id that AppIdByName can
        /// return passes this check.
        /// </summary>
        public static string AppIdByBundleId(string appBundleId)
        {
            switch (appBundleId)
            {
                case "com.vitotechnology.StarWalk": return appBundleId;
                case "com.vitotechnology.StarWalk2": return appBundleId;
                case "com.vitotechnology.StarWalk2Free": return appBundleId;
                case "com.vitotechnology.SolarWalk": return appBundleId;
                case "com.vitotechnology.SolarWalkFree": return appBundleId;
                case "com.vitotechnology.SolarWalkLite": return appBundleId;
                case "com.vitotechnology.StarWalkKids": return appBundleId;
                case "com.vitotechnology.WhatTheQuote": return appBundleId;
                case "com.vitotechnology.NextNumbers2": return appBundleId;
                case "com.vitotechnology.SolarWalk2": return appBundleId;
                case "com.vitotechnology.SolarWalk2Free": return appBundleId;
                case "com.vitotechnology.SpaceMuseum": return appBundleId;
            }

            return null;
        }
    }
}
