/*
 * Sets up Pushwoosh push notifications on Android and hands each message's custom data, decoded
 * from nested JSON, to subscribers of OnPushAccepted. The constructor wires the plugin's events,
 * sets the app code and GCM project number, then initialises and registers; on other platforms it
 * only subscribes the callback.
 */
using System;
using Evrerel.ThirdParty;
using UnityEngine;
using MiniJSON;

namespace Evrerel.ThirdParty
{
    public class PushNotificationProxy
    {
        public delegate void PushAccepted(System.Collections.IDictionary d);
        
        /// <summary>
        /// Stays null unless running on Android.
        /// </summary>
        public PushNotificationsAndroid pushImpl;
        public event PushAccepted OnPushAccepted;
        public event Action OnRegisteredForPushNotifications;
        public event Action OnFailedToRegisteredForPushNotifications;
        public PushNotificationProxy(UnityEngine.GameObject gameObject, PushAccepted action)
        {
            if(Application.platform == RuntimePlatform.Android)
            {
                pushImpl = gameObject.AddComponent<PushNotificationsAndroid>();
                pushImpl.OnPushNotificationsReceived += new Pushwoosh.NotificationHandler(this.PushNotificationReceived);
                // The registration token and the error value are discarded; only the proxy's own
                // events are raised.
                pushImpl.OnRegisteredForPushNotifications += new Pushwoosh.RegistrationSuccessHandler((token) => { OnRegisteredForPushNotifications.Raise();});
                pushImpl.OnFailedToRegisteredForPushNotifications +=new Pushwoosh.RegistrationErrorHandler((error) => {OnFailedToRegisteredForPushNotifications.Raise();}) ;
                Pushwoosh.ApplicationCode = PWIDs.pushwooshID;
                Pushwoosh.GcmProjectNumber = PWIDs.pushwooshGCM;
                pushImpl.ForceInitialize();
                pushImpl.RegisterForPushNotifications();
            }
            OnPushAccepted += action;
        }

        private void PushNotificationReceived(string payload)
        {
            Debug.Log("On Push Notification Recieved: " + payload);

            // A payload that is not a JSON object gives null here, and the message is dropped.
            System.Collections.IDictionary djson = Json.Deserialize(payload) as System.Collections.Generic.Dictionary<string, object>; 
            
            if(djson == null)
            {
                Debug.Log("djson = null");
                return;
            }

            System.Collections.IDictionary ujson = null;

            // Field u holds the custom data as a JSON string, so it is parsed a second time; for
            // example a u value of the string {"level":3} yields a dictionary with key level
            // mapped to 3.
            ujson = Json.Deserialize(djson["u"] as string) as System.Collections.Generic.Dictionary<string, object>; 

            // Subscribers are called before the null check below, so they may receive null.
            if(OnPushAccepted != null)
            {
                OnPushAccepted(ujson);
            }

            if(ujson == null)
            {
                Debug.Log("ujson = null");
            }
            else
            {
                Debug.Log("ujson != null");
                foreach(string key in ujson.Keys)
                {
                    Debug.Log("Key = " + key + ", value = " + ujson[key]);
                }
            }

            Debug.Log("On Push Notification Finish");
        }
    }
}
