/*
 * Turns a path that may hold placeholder tokens, a bundle id or a "title-" name into an app id
 * through Evrerel.AppIds, then either opens a store page for it or checks whether that package is
 * installed. Installed checks go through the Android package manager over JNI. IsAppInstalledByID
 * walks the whole package list on every call. IsAppInstalledByIDFast instead uses a lowercase list
 * that PrepareInstalledItems builds once. OpenMarket logs the final URL to Flurry before handing
 * it to the platform.
 */
using System.Collections.Generic;

using MiniJSON;

using UnityEngine;

public class Market
{
    public static string EvrerelApps
    {
        get { return "Evrerel%20Technology"; }
    }

    public static void OpenMarket(string path, bool showInsideApp = true, string source = null, string campaign = null, bool promoToNewUser = false, string promoTitle = null, string promoMessage = null)
    {
        // Placeholders are replaced first so that the id lookups see the resolved text.
        path = path.Replace ("%BUNDLE_ID%", Versions.BundleId);
        path = path.Replace ("%EVREREL_APPS%", EvrerelApps);

        string appid = null;
        string title = null;

        appid = Evrerel.AppIds.AppIdByBundleId (path);
        const string marker = "title-";
        // A "title-" prefix overrides the bundle-id result: "title-Foo" looks up "Foo" by name and
        // drops whatever the earlier lookup found.
        if (path.StartsWith (marker)) 
        {
            title = path.Substring (marker.Length);
            appid = Evrerel.AppIds.AppIdByName (title);
        }
        Debug.LogError ("Path = " + path + ", AppID = " + appid);

        if (appid != null) 
        {
            path = "market://details?id=" + appid;
            // The referrer is added only when both source and campaign are non-empty. Its
            // separators are percent-encoded so they stay inside the referrer value: source "a"
            // and campaign "b" give "&referrer=utm_source%3Da%26utm_campaign%3Db".
            if (!string.IsNullOrEmpty (campaign) && !string.IsNullOrEmpty (source)) path += "&referrer=utm_source%3D" + source + "%26utm_campaign%3D" + campaign;
        }
        else if (!path.StartsWith("http://") && !path.StartsWith("https://"))
        {
            path = "market://search?q=pub:" + path;
        }

        FlurryAgent.Instance.logEvent("Market - Open URL", new Dictionary<string, string>() { { "Url", path } });
        
        Application.OpenURL(path);
    }

    /// <summary>
    /// Resolves the path the same way as OpenMarket, except that %EVREREL_APPS% is not replaced. A
    /// path with no app id yields false, because no package name compares equal to null.
    /// </summary>
    public static bool IsAppInstalled (string path) 
    {
        path = path.Replace ("%BUNDLE_ID%", Versions.BundleId);

        string appid = null;
        appid = Evrerel.AppIds.AppIdByBundleId (path);
        const string marker = "title-";
        if (path.StartsWith (marker)) 
        {
            var title = path.Substring (marker.Length);
            appid = Evrerel.AppIds.AppIdByName (title);
        }
        return IsAppInstalledByID (appid);
    }

    /// <summary>
    /// Null until PrepareInstalledItems first runs; after that it holds the lowercase package names
    /// that start with "com.evrerel".
    /// </summary>
    static List<string> installedItems;

    /// <summary>
    /// Replaces the list on each call. Every Java object is disposed by its using block so the JNI
    /// references are released.
    /// </summary>
    public static void PrepareInstalledItems ()
    {
        installedItems = new List<string> ();

        using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using(AndroidJavaObject currentActivity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                using(AndroidJavaObject content = currentActivity.Call<AndroidJavaObject>("getApplicationContext"))
                {
                    using(AndroidJavaObject manager = content.Call<AndroidJavaObject>("getPackageManager"))
                    {
                        using(AndroidJavaObject pkgs = manager.Call<AndroidJavaObject>("getInstalledPackages",0))
                        {
                            int pkgsCount = pkgs.Call<int>("size");
                            for (int i = 0; i < pkgsCount; i++)
                            {
                                using (AndroidJavaObject pkg = pkgs.Call<AndroidJavaObject>("get", i))
                                {
                                    string appid = pkg.Get<string>("packageName");

                                    // Only the known apps are kept; the check runs on the name
                                    // before lowercasing.
                                    if (Evrerel.AppIds.AppIdByBundleId(appid) != null)
                                    {
                                        installedItems.Add(appid.ToLower());
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the list lazily on first use and never refreshes it after that. appid must be
    /// non-null because it is lowercased, and lowercasing both sides makes the match
    /// case-insensitive.
    /// </summary>
    public static bool IsAppInstalledByIDFast(string appid)
    {
        if (installedItems == null)
        {
            PrepareInstalledItems();
        }

        return installedItems.Contains(appid.ToLower());
    }

    /// <summary>
    /// Has no cache and scans every installed package, returning at the first case-insensitive
    /// match. The using blocks still dispose their objects on that early return.
    /// </summary>
    public static bool IsAppInstalledByID(string appid)
    {
        using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using(AndroidJavaObject currentActivity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                using(AndroidJavaObject content = currentActivity.Call<AndroidJavaObject>("getApplicationContext"))
                {
                    using(AndroidJavaObject manager = content.Call<AndroidJavaObject>("getPackageManager"))
                    {
                        using(AndroidJavaObject pkgs = manager.Call<AndroidJavaObject>("getInstalledPackages",0))
                        {
                            int pkgsCount = pkgs.Call<int>("size");
                            
                            for (int i = 0; i < pkgsCount; i++)
                            {
                                using (AndroidJavaObject pkg = pkgs.Call<AndroidJavaObject>("get", i))
                                {
                                    string pkgname = pkg.Get<string>("packageName");
                                    if(string.Compare(pkgname, appid, System.StringComparison.OrdinalIgnoreCase) == 0) {
                                        return true;
                                    }
                                    
                                }
                            }
                        }
                    }
                }
            }
        }
        return false;
    }
}
