using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
#if UNITY_EDITOR
#endif

public class MonoPInvokeCallbackAttribute : System.Attribute
{
	private Type type;
	public MonoPInvokeCallbackAttribute(Type t) { type = t; }
}

namespace Evrerel {
	public class NotificationEventArgs: EventArgs
	{
		public NotificationEventArgs(string json)
		{
			this.Json = json;
			this.dict = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
		}
		public NotificationEventArgs(IDictionary dict)
		{
			this.Json = MiniJSON.Json.Serialize(dict);
			this.dict = dict;
		}
		public IDictionary dict { get; private set; }
		public string Json { get; private set; }
	}

	public class NotificationScript : Singleton<NotificationScript> {
        static void __RegisterLocalNotificationCallback(string gameObjectName, string methodName)
        {
        }
        static bool __IsRegisteredForRemoteNotifications()
        {
            return false;
        }

        static void __RegisterShortcutCallback(string gameObjectName, string methodName)
        {
        }
        static void __UnregisterShortcutCallback()
        {
        }

        public Evrerel.ThirdParty.PushNotificationProxy pushNotification;

        protected NotificationScript() {}
		new void Awake ()
		{
			base.Awake();
			__RegisterLocalNotificationCallback(this.gameObject.name, "LocalPushAccepted");
			__RegisterShortcutCallback(this.gameObject.name, "ShortcutCallAccepted");
            pushNotification = new Evrerel.ThirdParty.PushNotificationProxy(this.gameObject, PushAcceptedHandler);
            pushNotification.OnRegisteredForPushNotifications += UpdateRegisterNotifications;
            pushNotification.OnFailedToRegisteredForPushNotifications += UpdateRegisterNotifications;
		}
		public override void OnDestroy ()
		{
			__UnregisterShortcutCallback();
            pushNotification.OnRegisteredForPushNotifications -= UpdateRegisterNotifications;
            pushNotification.OnFailedToRegisteredForPushNotifications -= UpdateRegisterNotifications;
            if (OnRegisterNotificationStateChanded != null)
            {
                foreach (var h in OnRegisterNotificationStateChanded.GetInvocationList())
                    OnRegisterNotificationStateChanded -= (Action)h;
            }
            base.OnDestroy();
		}
		private void LocalPushAccepted (string json)
		{
            Debug.Log("LocalPushAccepted");
            if (json == null)
                return;
			this.OnReceive (json);
		}
        
        static void PushAcceptedHandler(IDictionary d)
        {
            Debug.Log("PushAcceptedHandler");
            if (d != null && Instance.Receive != null)
                Instance.Receive(Instance, new NotificationEventArgs(d));
        }

		private void ShortcutCallAccepted (string userInfo) {
			NativeLog.Log("NotificationScript.OnShortcutCall" + userInfo);
			try {
                var dict = Json.Deserialize(userInfo) as Dictionary<string, object>;
                if (dict == null)
                {
                    Debug.LogError("NotificationScript.OnShortcutCall: can't parse userInfo");
                    return;
                }
                var action = dict["type"] as string;
                if (string.IsNullOrEmpty(action))
                {
                    Debug.LogError("NotificationScript.OnShortcutCall: can't parse type");
                    return;
                }

                this.OnShortcut(action);
			}
			catch(Exception e) {
				Debug.LogError("NotificationScript.OnShortcutCall: exeption: " + e.Message);
			}
		}

        public bool IsRegisterNotifications
        {
            get
            {
                if (isRegisterNotification.HasValue)
                    return isRegisterNotification.Value;
                isRegisterNotification = __IsRegisteredForRemoteNotifications();
                return isRegisterNotification.Value;
            }
        }
        bool? isRegisterNotification;
        void UpdateRegisterNotifications()
        {
            var oldState = isRegisterNotification;
            isRegisterNotification = __IsRegisteredForRemoteNotifications();
            if (!oldState.HasValue || oldState != isRegisterNotification)
                OnRegisterNotificationStateChanded.Raise();
        }
        void OnApplicationPause(bool isPaused)
        {
            UpdateRegisterNotifications();
        }

		public event Action OnRegisterNotificationStateChanded;

		public event EventHandler<NotificationEventArgs> Receive;
		protected void OnReceive (string json) {
			if (Receive != null)
				this.Receive(this, new NotificationEventArgs(json));
		}
		
		public event Action<string> Shortcut;
		protected void OnShortcut (string type) {
			Debug.Log("Action-" + type);
			if (Shortcut != null)
				Shortcut(type);
		}
	}
}
