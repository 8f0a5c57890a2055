/*
 * Exposes Unity's current internet reachability state unchanged.
 */
using UnityEngine;

namespace Evrerel.Network {

    public sealed class Reachability {

        public static UnityEngine.NetworkReachability NetworkReachability
        {
            get { return Application.internetReachability; }
        }
    }
}
