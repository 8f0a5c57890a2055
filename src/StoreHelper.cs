/*
 * Static Unity helpers: convert a four-item 0–255 list to a Color, copy a StreamingAssets file to
 * disk as text, and report whether the Android screen is at least 600 dp wide, measured once and
 * cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class StoreHelper
{
    /// <summary>
    /// Runs once, when the class is first used; for example, 1200 px at density 2.0 gives 600 dp,
    /// so the result is true.
    /// </summary>
    private static bool isLight = AndroidScreenWidthDP >= 600f;

    public static Color ToColor(object obj)
    {
        // Null or any non-list input yields white; list items must be boxed longs, or the casts
        // throw.
        List<object> list = obj as List<object>;
        if (list == null)
        {
            return Color.white;
        }
        float r = ((long)list[0]) / 255f;
        float g = ((long)list[1]) / 255f;
        float b = ((long)list[2]) / 255f;
        float a = ((long)list[3]) / 255f;
        return new Color(r, g, b, a);
    }

    public static void CopyFileFromStreamingAssets(string src_path, string dst_path)
    {
        try
        {
            byte[] bytes = Utils.LoadBinaryFromStreamingAssets(System.IO.Path.Combine(Application.streamingAssetsPath, src_path));
            if (bytes == null)
            {
                return;
            }

            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(bytes))
            {
                // The bytes are decoded as text before being written, so this is not a
                // byte-for-byte copy.
                System.IO.StreamReader reader = new System.IO.StreamReader(memoryStream);
                File.WriteAllText(dst_path, reader.ReadToEnd());
            }
        }
        catch (Exception e)
        {
            // Failures are logged, not rethrown.
            Debug.LogException(e);
        }
    }

    private static float AndroidScreenWidthDP
    {
        get
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject resources = activity.Call<AndroidJavaObject>("getResources");
            AndroidJavaObject displayMetrics = resources.Call<AndroidJavaObject>("getDisplayMetrics");
            // For example, 1080 px / 2.625 density ≈ 411 dp.
            float widthDp = displayMetrics.Get<int>("widthPixels") / displayMetrics.Get<float>("density");
            Debug.Log("AndroidScreenWidthDP " + widthDp);
            return widthDp;
        }
    }

    public static bool IsLight
    {
        get { return isLight; }
    }

    public static bool IsTablet
    {
        get
        {
            return IsLight;
        }
    }
}
