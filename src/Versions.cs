/*
 * Reads the version, Git hash and bundle id from versions.json in streaming assets when the class
 * is first used. When the file or a key is missing, it falls back to '0.0.0' and 'Unknown'.
 * IsNewVersionLaunch compares the bundled version with the one stored in PlayerPrefs, then stores
 * the bundled one.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

public static class Versions
{
    public static Version Version { get; private set; }
    public static string GitHash { get; private set; }
    public static string BundleId { get; private set; }
    public static string FilePath { get; private set; }
    
    private static bool IsInited { get; set; }

    static Versions()
    {
        Init();
    }

    /// <summary>
    /// Set on the first read and kept, so the answer holds for the whole run. A stored '0.0' never
    /// equals a bundled 0.0.0, because System.Version treats a missing build part as different, so
    /// a fresh install reports true.
    /// </summary>
    private static bool? isNewVersionLaunch;
    public static bool IsNewVersionLaunch
    {
        get
        {
            if (isNewVersionLaunch.HasValue)
            {
                return isNewVersionLaunch.Value;
            }

            const string VERSION_KEY = "Version";
            string currentVersionString = PlayerPrefs.GetString(VERSION_KEY, "0.0");
            Version currentVersion = new Version(currentVersionString);
            isNewVersionLaunch = currentVersion != Version;

            PlayerPrefs.SetString(VERSION_KEY, Version.ToString());

            return isNewVersionLaunch.Value;
        }
    }

    public static bool Init()
    {
        FilePath = Application.streamingAssetsPath + "/versions.json";
        var text = Utils.LoadTextFromStreamingAssets(FilePath);
        // Text that is not a JSON object counts as a missing file.
        var jsonData = text != null ? Json.Deserialize(text) as Dictionary<string, object> : null;

        if (jsonData != null)
        {
            // A missing version is filled with a Version object, and the string cast of that
            // object then throws. It lands in the catch and gives 0.0.0, just like a malformed
            // version.
            if (!jsonData.ContainsKey("version")) jsonData["version"] = new Version("0.0.0");
            try
            {
                Version = new Version((string) jsonData["version"]);
            }
            catch(Exception)
            {
                Version = new Version("0.0.0");
            }
            if (!jsonData.ContainsKey("gitHash")) jsonData["gitHash"] = "Unknown";
            GitHash = (string)jsonData["gitHash"];
            if (!jsonData.ContainsKey("bundleId")) jsonData["bundleId"] = "Unknown";
            BundleId = (string)jsonData["bundleId"];
            IsInited = true;
        }
        else
        {
            Version = new Version("0.0.0");
            GitHash = "Unknown";
            BundleId = "Unknown";
        }
        return IsInited;
    }
}
