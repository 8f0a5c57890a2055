/*
 * Obtains a GPS fix through an Android Java location plugin and reports it through events on one
 * lazily created shared instance. UpdateLocation only arms a flag; the next per-frame Update
 * starts the plugin, polls it, and keeps or replaces CurrentLocation by how far the new fix lies
 * from the old one. Without a fix, a timer counts down, and on expiry an error is raised and the
 * plugin restarted.
 */
using System;
using UnityEngine;

namespace Evrerel
{
    public sealed class LocationManager
    {
        private static LocationManager _instance;

        public delegate void EventLocationHandler();
        public event EventLocationHandler StartLocating;
        public event EventLocationHandler StopLocating;

        public delegate void EventLocationErrorHandler(string message);
        public event EventLocationErrorHandler Error;

        public delegate void EventLocation(Location location);
        public event EventLocation Current;

        private Location currentLocation;
        public Location CurrentLocation { get { return currentLocation; } }

        public bool Updating { get; private set; }
        private bool needUpdate;
        /// <summary>
        /// Seconds left in the current attempt; it only counts down in Update calls that find no
        /// fix.
        /// </summary>
        private float updateTimer = TimeOut;
        private const float TimeOut = 60;

        private AndroidJavaObject locationInstance;
        public static LocationManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new LocationManager();
                return _instance;
            }
        }

        private bool permissionWasRequested;
        public bool PermissionWasRequested
        {
            get { return permissionWasRequested; }
        }

        public void RequestPermission()
        {
            // Marked as requested even when the permission is already granted and no request is
            // made.
            permissionWasRequested = true;
            if (!AndroidPermissions.Instance.hasPermissions(AndroidPermissions.LOCATION_FINE))
                AndroidPermissions.Instance.requestPermissions(AndroidPermissions.LOCATION_FINE,
                    AndroidPermissions.RequestCode.LOCATION_FINE);
        }

        private LocationManager()
        {
            Input.compass.enabled = true;
        }
        /// <summary>
        /// Clears the start flag and resets the timeout, then replaces locationInstance with the
        /// plugin instance for the current Unity activity, also on restarts after a timeout.
        /// </summary>
        private void StartUpdating()
        {
            needUpdate = false;
            Updating = true;
            updateTimer = TimeOut;

            var playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
            using (var locationPlugin = new AndroidJavaClass("com.renranix.location.LocationPlugin"))
                locationInstance = locationPlugin.CallStatic<AndroidJavaObject>("getInstance", activity, 1000.0F);

            if (StartLocating != null)
                StartLocating();
        }

        private void StopUpdating()
        {
            Updating = false;
            if (StopLocating != null)
                StopLocating();
        }

        /// <summary>
        /// Needs calling every frame, since the timeout is measured with Time.deltaTime.
        /// </summary>
        public void Update()
        {
            if (needUpdate)
                StartUpdating();
            if (Updating)
                if (locationInstance != null && locationInstance.Call<bool>("HasLocation"))
                {
                    Location loc = new Location(
                        locationInstance.Call<double>("GetLatitude"), 
                        locationInstance.Call<double>("GetLongitude"), 
                        locationInstance.Call<double>("GetAltitude"), 
                        Location.Type.GPS);
                    // A fix within 1000 m of the stored one stops updating without raising
                    // Current; one farther away, or the first fix, becomes CurrentLocation and is
                    // published. Exactly 1000 m matches no branch, so polling goes on.
                    if (currentLocation != null &&  loc != null && Location.Distance(currentLocation, loc) < 1000.0D)
                        StopUpdating();
                    else if (currentLocation != null && loc != null && Location.Distance(currentLocation, loc) > 1000.0D)
                    {
                        currentLocation = loc;
                        if (Current != null)
                            Current(currentLocation);
                    }
                    else if (currentLocation == null && loc != null)
                    {
                        currentLocation = loc;
                        if (Current != null)
                            Current(currentLocation);
                    }
                }
                else if (updateTimer <= 0)
                {
                    // Raises StopLocating, Error, then StartLocating, so a search without a fix
                    // never ends by itself.
                    StopUpdating();
                    if (Error != null)
                        Error("Can't initialize location: time out");
                    StartUpdating();
                }
                else
                    updateTimer -= UnityEngine.Time.deltaTime; 
        }

        public void UpdateLocation()
        {
            if (!AndroidPermissions.Instance.hasPermissions(AndroidPermissions.LOCATION_FINE))
            {
                if (Error != null)
                    Error("User not allowed location service");
                return;
            }
            // A call while already updating is ignored rather than restarting the search.
            if (!Updating)
                needUpdate = true;
        }
    }
}
