/*
 * Shows server-defined alert notifications: it downloads them, caches them, and shows each one
 * when the app reports a named trigger. The constructor first reloads the persisted seen
 * identifiers and the cached notification list from the temporary cache folder. It then asks the
 * server for the active identifiers and downloads each one that is neither cached nor seen. Each
 * downloaded file is parsed into a Notification and the whole list is written back to the cache.
 * TryShowAlert matches a trigger name against each notification's actions, counts launches until
 * the configured count is reached, then hands localized texts to the caller's dialog delegate and
 * records the notification as seen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Network;

namespace Evrerel.Service
{
    public sealed class ServerNotificationCenter
    {
        /// <summary>
        /// The last parameter is the dialog's result callback; the string passed to it names the
        /// pressed button, and only "ButtonOk" opens the URL.
        /// </summary>
        public delegate void NotificationAction(string identifier, string title, string text, string okTitle, string cancelTitle, Action<string> who);
        /// <summary>
        /// One alert as parsed by ParseNotification. okAction is the URL opened on the OK button;
        /// checkAction is read from "check" and written back by SaveNotifications.
        /// </summary>
        private sealed class Notification
        {
            public string identifier;
            public string okTitle;
            public string okAction;
            public string checkAction;
            public string cancelTitle;
            public string title;
            public string text;
            public List<ClientAction> actions;

            public override string ToString()
            {
                var sactions = "[";
                if (actions != null)
                {
                    foreach (var action in actions)
                        sactions += action + " ";
                }
                sactions += "]";
                // Used in the debug log written by LoadNotifications; actions are joined with a
                // trailing space inside brackets.
                return string.Format("identifier:{0}\ntitle:{1}\ntext:{2}\nactions:{3}",
                                     identifier, title, text,
                                     sactions);
            }
        }
        /// <summary>
        /// One trigger name for an alert. With launchCount 0 the alert shows on the first matching
        /// trigger; otherwise currentLaunchCount counts the earlier triggers and is persisted
        /// between runs.
        /// </summary>
        private sealed class ClientAction
        {
            public string name;
            public int currentLaunchCount;
            public int launchCount;

            public override string ToString()
            {
                return string.Format("name: {0}\nlaunchCount: {1}\ncurrentLaunchCount: {2}", name, launchCount, currentLaunchCount);
            }
        }

        private const string alreadySeenNotificationsFileName = "notifications_already_seen.json";
        private const string notificationsFileName = "notifications.json";

        private string applicationIdentifier;
        private string serverURL;

        /// <summary>
        /// Identifiers persisted to notifications_already_seen.json; ParseNotification and
        /// RequestActiveNotificationIdentifier skip any identifier found here.
        /// </summary>
        private List<string> alreadySeenNotifications = new List<String>();
        private List<Notification> notifications = new List<Notification>();

        /// <summary>
        /// Set inside the dialog callback; after that, every TryShowAlert call on this instance
        /// returns false.
        /// </summary>
        private bool alreadyShow;

        public ServerNotificationCenter(string applicationIdentifier, string serverURL)
        {
            this.applicationIdentifier = applicationIdentifier;
            this.serverURL = serverURL;

            // The order matters: ParseNotification filters against the seen list, so it must be
            // loaded before cached notifications. The cached list must be loaded before the
            // request, because the request skips identifiers already present in it.
            LoadAlreadySeenNotifications();
            LoadNotifications();
            RequestNotifications();
        }

        private void LoadAlreadySeenNotifications()
        {
            try
            {
                var path = System.IO.Path.Combine(Application.temporaryCachePath, alreadySeenNotificationsFileName);
                // A null result is treated as "nothing saved yet" and leaves the empty list from
                // the field initializer.
                var text = Utils.LoadTextFromStreamingAssets(path);
                if (text == null)
                {
                    Debug.Log("ServerNotificationCenter: can't load already seen notifications");
                    return;
                }

                var data = MiniJSON.Json.Deserialize(text) as List<object>;
                if (data == null)
                {
                    Debug.Log("ServerNotificationCenter: can't parse already seen notifications");
                    return;
                }
                // The list is replaced only after the JSON parsed as an array. A non-string entry
                // makes the cast throw, and the entries added before it stay in the list.
                alreadySeenNotifications = new List<string>();
                foreach (var dobj in data)
                    alreadySeenNotifications.Add((string)dobj);
            }
            catch (Exception e)
            {
                Debug.LogError("ServerNotificationCenter: can't parse already seen notifications: " + e.Message);
                return;
            }
        }

        private void SaveAlreadySeenNotifications()
        {
            var json = MiniJSON.Json.Serialize(alreadySeenNotifications);
            if (json == null)
            {
                Debug.Log("ServerNotificationCenter: can't pack already seen notifications");
                return;
            }

            var path = System.IO.Path.Combine(Application.temporaryCachePath, alreadySeenNotificationsFileName);
            Utils.WriteAllText(path, json);
        }

        /// <summary>
        /// Appends without checking for duplicates and rewrites the whole file right away.
        /// </summary>
        private void UpdateAlreadySeenNotifications(string identifier)
        {
            alreadySeenNotifications.Add(identifier);
            SaveAlreadySeenNotifications();
        }

        private void LoadNotifications()
        {
            var path = System.IO.Path.Combine(Application.temporaryCachePath, notificationsFileName);
            string allText;
            try
            {
                allText = Utils.ReadAllText(path);
            }
            catch (Exception)
            {
                Debug.Log("ServerNotificationCenter: can't load notifications");
                return;
            }
            // A null or empty file counts the same as a missing one, so the list stays empty.
            if (string.IsNullOrEmpty(allText))
            {
                Debug.Log("ServerNotificationCenter: can't load notifications");
                return;
            }

            var json = MiniJSON.Json.Deserialize(allText) as Dictionary<string, object>;
            if (json == null)
            {
                Debug.Log("ServerNotificationCenter: can't parse notifications json\n" + allText);
            }

            try
            {
                // A missing "notifications" key or a non-list value throws before the list is
                // reset. If one entry throws later, the entries parsed before it are kept and the
                // rest are skipped.
                var jsonNotifications = (IList)json["notifications"];
                this.notifications = new List<Notification>();
                foreach (var dobj in jsonNotifications)
                {
                    var djson = dobj as Dictionary<string, object>;
                    // Already-seen or incomplete entries come back as null and are dropped here.
                    var notification = ParseNotification(djson);
                    if (notification != null)
                    {
                        this.notifications.Add(notification);
                        Debug.Log("ServerNotificationCenter:LoadNotifications\n" + notification);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log("ServerNotificationCenter: can't parse notification " + e + "\n" + allText);
            }
        }

        private static bool IsInsideCacheFolder(string path)
        {
            var basePath = System.IO.Path.GetFullPath(Application.temporaryCachePath)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                + System.IO.Path.DirectorySeparatorChar;
            // A single trailing separator is appended to the base, so a sibling folder such as
            // "Cache2" does not pass a prefix test against "Cache". An identifier like "../x"
            // resolves outside the folder and is rejected. The comparison is ordinal and
            // case-sensitive.
            return System.IO.Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal);
        }

        private void LoadNotification(string identifier)
        {
            // This is the same path that RequestNotifications downloads into.
            var path = System.IO.Path.Combine(Application.temporaryCachePath, "action-" + identifier);
            if (!IsInsideCacheFolder(path))
            {
                Debug.Log("ServerNotificationCenter: wrong notification identifier " + identifier);
                return;
            }
            string allText;
            try
            {
                allText = Utils.ReadAllText(path);
            }
            catch (Exception)
            {
                Debug.Log("ServerNotificationCenter: can't load notifications");
                return;
            }
            if (string.IsNullOrEmpty(allText))
            {
                Debug.Log("ServerNotificationCenter: can't load notifications");
                return;
            }

            var json = MiniJSON.Json.Deserialize(allText) as Dictionary<string, object>;
            if (json == null)
            {
                Debug.Log("ServerNotificationCenter: can't parse notifications json\n" + allText);
            }

            try
            {
                // Adds the new entry, then saves the whole list. The entry is saved in the
                // "actions" format, so the next start reads it through the other branch of
                // ParseNotification.
                var notification = ParseNotification(json);
                if (notification != null)
                    notifications.Add(notification);

                SaveNotifications();
            }
            catch (Exception e)
            {
                Debug.Log("ServerNotificationCenter: can't parse notification " + e + "\n" + allText);
            }
        }

        private Notification ParseNotification(Dictionary<string, object> djson)
        {
            // A missing "_id" throws KeyNotFoundException to the caller. An already-seen
            // identifier returns null before any other field is read.
            var id = (string)djson["_id"];
            if (alreadySeenNotifications.Contains(id) == true)
                return null;

            var notification = new Notification();
            notification.identifier = id;
            // Server files list triggers under "appear_after", and the cache written by
            // SaveNotifications uses "actions". The branch taken decides whether
            // currentLaunchCount starts at zero or is restored.
            if (djson.ContainsKey("appear_after"))
            {
                var appearAfter = (IList)djson["appear_after"];
                notification.actions = new List<ClientAction>();
                foreach (var dobj in appearAfter)
                {
                    var name = (string)dobj;
                    // A numeric suffix after the last underscore is the launch count: "level_up_5"
                    // gives name "level_up" and count 5. For "start_x" or "start_", Convert
                    // throws, the catch keeps the full name, and the count stays 0. A name without
                    // an underscore also gets count 0.
                    var optionIndex = name.LastIndexOf("_");
                    var launchCount = 0;
                    if (optionIndex != -1)
                    {
                        var option = name.Substring(optionIndex + 1);
                        try
                        {
                            launchCount = Convert.ToInt32(option);
                            name = name.Substring(0, optionIndex);
                        }
                        catch
                        {

                        }
                    }
                    var action = new ClientAction();
                    action.name = name;
                    action.launchCount = launchCount;
                    notification.actions.Add(action);
                }

                // A notification with no trigger names can never match, so it is discarded.
                if (notification.actions.Count == 0)
                    return null;
            }
            else
            {
                var actions = (IList)djson["actions"];
                notification.actions = new List<ClientAction>();
                foreach (var jaction in actions)
                {
                    // Non-object entries are skipped rather than failing the whole notification.
                    var jdaction = jaction as Dictionary<string, object>;
                    if (jdaction == null)
                        continue;

                    var name = (string)jdaction["name"];
                    var launchCount = 0;
                    var currentLaunchCount = 0;
                    try
                    {
                        // Both counts sit in one try block. If "launchCount" converts but
                        // "currentLaunchCount" is missing, the launch count is kept and the
                        // current count stays 0.
                        launchCount = Convert.ToInt32(jdaction["launchCount"]);
                        currentLaunchCount = Convert.ToInt32(jdaction["currentLaunchCount"]);
                    }
                    catch { }
                    var action = new ClientAction();
                    action.name = name;
                    action.launchCount = launchCount;
                    action.currentLaunchCount = currentLaunchCount;
                    notification.actions.Add(action);
                }

                if (notification.actions.Count == 0)
                    return null;
            }
            
            // A missing "ok_button" or "cancel_button" key, or a missing "title", "action" or
            // "check" inside them, throws to the calling method's catch. A null title returns null
            // instead.
            var modalWindow = djson["ok_button"] as Dictionary<string, object>;           
            notification.okTitle = (string)modalWindow["title"];
            notification.okAction = (string)modalWindow["action"];
            notification.checkAction = (string)modalWindow["check"];
            if (notification.okTitle == null)
                return null;
            
            var cancelModalWindow = djson["cancel_button"] as Dictionary<string, object>;
            notification.cancelTitle = (string)cancelModalWindow["title"];
            if (notification.cancelTitle == null)
                return null;
            
            // Title and text are optional and default to empty strings, so localization never
            // receives null for them.
            notification.title = djson.ContainsKey("title") ? (string)djson["title"] : null;
            if (notification.title == null)
                notification.title = string.Empty;
            notification.text = djson.ContainsKey("text") ? (string)djson["text"] : null;
            if (notification.text == null)
                notification.text = string.Empty;
            return notification;
        }

        private void SaveNotifications()
        {
            // Builds the same shape that LoadNotifications and the "actions" branch of
            // ParseNotification read back, wrapped in a root "notifications" array.
            var jnotifications = new List<Dictionary<string, object>>();
            foreach (var notification in notifications)
            {
                var jactions = new List<Dictionary<string, object>>();
                foreach (var action in notification.actions)
                {
                    jactions.Add(new Dictionary<string, object>
                    {
                        {"name", action.name},
                        {"launchCount", action.launchCount},
                        {"currentLaunchCount", action.currentLaunchCount}
                    });
                }
                var djson = new Dictionary<string, object>
                {   
                    {"_id", notification.identifier},
                    {"title", notification.title},
                    {"text", notification.text},
                    {"actions", jactions},
                    {"ok_button", new Dictionary<string, object>{
                        {"title", notification.okTitle},
                        {"action", notification.okAction},
                        {"check", notification.checkAction}
                        }
                    },
                    {"cancel_button", new Dictionary<string, object>{
                        {"title", notification.cancelTitle}
                        }
                    }
                };
                jnotifications.Add(djson);
            }
            var jroot = new Dictionary<string, object>();
            jroot.Add("notifications", jnotifications);
            
            var json = MiniJSON.Json.Serialize(jroot);
            if (json == null)
            {
                Debug.Log("ServerNotificationCenter: can't pack notifications");
                return;
            }
            
            var path = System.IO.Path.Combine(Application.temporaryCachePath, notificationsFileName);
            Utils.WriteAllText(path, json);
        }

        private void RequestActiveNotificationIdentifier(Action<string> action)
        {
            // The same name is used for the server URL and the local cache file, which the ETag
            // download compares against.
            var fileName = "active-message-" + applicationIdentifier;
            var uri = new Uri(serverURL + "/" + fileName);
            var path = System.IO.Path.Combine(Application.temporaryCachePath, fileName);
            DownloadFile.LoadWithEtag(uri, path, delegate(DownloadFile.DownloadStatus status)
            {
                // NotModified still reads the file, because the earlier download left the current
                // content in the cache.
                if (status == DownloadFile.DownloadStatus.Complete || status == DownloadFile.DownloadStatus.NotModified)
                {
                    var allText = Utils.ReadAllText(path);
                    if (allText == null)
                    {
                        Debug.Log("ServerNotificationCenter: can't load active notification identifier");
                        return;
                    }

                    var json = MiniJSON.Json.Deserialize(allText) as Dictionary<string, object>;
                    if (json == null)
                    {
                        Debug.Log("ServerNotificationCenter: can't parse active notification identifier\n" + allText);
                        return;
                    }
                    object djsonCurrentIDs;
                    bool check = json.TryGetValue("current_ids", out djsonCurrentIDs);
                    if (check == true)
                    {
                        // Each identifier is passed on only if it is non-empty, not already in the
                        // loaded list and not marked seen. This avoids downloading a notification
                        // again that is cached or was already shown.
                        var currentIDs = (IList)djsonCurrentIDs;
                        foreach (var sid in currentIDs)
                        {
                            if (!string.IsNullOrEmpty((string)sid) &&
                                null == notifications.Find(x => x.identifier == (string)sid) &&
                                false == alreadySeenNotifications.Contains((string)sid))
                                action((string)sid);
                        }
                    }
                    // A file without "current_ids" is logged and produces no identifiers.
                    if (check != true)
                    {
                        Debug.Log("ServerNotificationCenter: wrong active notification identifier\n" + allText);
                        return;
                    }
                }
                else
                {
                    Debug.Log("ServerNotificationCenter: can't load active notification identifier from server " + status + "\n" + uri + "\n" + path);
                }
            }, false);
        }

        private void RequestNotifications()
        {
            // Runs once for each new identifier. The identifier becomes both the cache file suffix
            // and the URL path, so it is checked against the cache folder first.
            RequestActiveNotificationIdentifier(delegate(string identifier)
            {
                var path = System.IO.Path.Combine(Application.temporaryCachePath, "action-" + identifier);
                if (!IsInsideCacheFolder(path))
                {
                    Debug.Log("ServerNotificationCenter: wrong notification identifier " + identifier);
                    return;
                }
                var uri = new Uri(serverURL + "/" + identifier);
                DownloadFile.LoadWithEtag(uri, path, delegate(DownloadFile.DownloadStatus status)
                {
                    // Only a fresh download is parsed. On NotModified the cached file is left
                    // untouched and nothing is added.
                    if (status == DownloadFile.DownloadStatus.Complete)
                    {
                        LoadNotification(identifier);
                    }
                    else if(status == DownloadFile.DownloadStatus.NotModified)
                    {
                        // ничего
                    }
                    else
                    {
                        Debug.Log("ServerNotificationCenter: can't load notification from server " + status + "\n" + uri + "\n" + path);
                    }
                }, false);
            });
        }

        public bool TryShowAlert(string identifier, NotificationAction action)
        {
            if (alreadyShow)
                return false;
            if (notifications == null)
                return false;     
            // The first notification in list order that has an action with this name wins, even if
            // a later one also matches.
            var notification = notifications.Find(delegate(Notification x)
            {
                return x.actions.Find(y => y.name == identifier) != null;
            });
            if (notification == null)
                return false;

            var notificationAction = notification.actions.Find(y => y.name == identifier);
            // With launchCount 3 and currentLaunchCount 0, the first two calls fail the check
            // (3≠1, 3≠2) and raise the counter to 2. The third call passes (3=3) and shows the
            // alert. Each skipped call is persisted, so counting continues across app runs.
            if (notificationAction.launchCount != 0 &&
                notificationAction.launchCount != notificationAction.currentLaunchCount + 1)
            {
                notificationAction.currentLaunchCount++;
                SaveNotifications();
                return false;
            }
            
            // Hands localized strings to the caller's dialog. The callback then sets alreadyShow
            // and removes and saves the notification, whichever button was pressed.
            action(identifier,
                   Localization.Localize(notification.title),
                   Localization.Localize(notification.text),
                   Localization.Localize(notification.okTitle),
                   Localization.Localize(notification.cancelTitle),
                   delegate (string who)
                   {
                        if (who == "ButtonOk")
                        {
                            FlurryAgent.Instance.logEvent("Server Notification - Open URL", new Dictionary<string, string>{{"Url", notification.okAction}});
                            Application.OpenURL(notification.okAction);
                        }
                        alreadyShow = true;
                        notifications.Remove(notification);
                        SaveNotifications();
                   });
            // Marks the notification as seen as soon as the dialog is requested, before the user
            // answers. If the callback never runs, ParseNotification still drops the cached entry
            // on the next start.
            UpdateAlreadySeenNotifications(notification.identifier);
            return true;
        }
    }
}
