/*
 * Gathers static helpers: an interface scale computed from density and the shortest screen side,
 * snapped to one of SupportedScales and cached per type. It also holds Android-only queries made
 * through Java bridges, depth-first walks over transform hierarchies and per-platform
 * streaming-asset and bundle paths. Its loads use a blocking WWW request for URLs and System.IO
 * otherwise, and return null on failure, which Versions relies on.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using UnityEngine;
using Evrerel;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public static class Utils
{
    /// <summary>
    /// Raw scale per type, 0 or 1; 0 means not yet computed.
    /// </summary>
    private static float[] notRoundedPixelScale;
    /// <summary>
    /// Snap targets; index 0 is the fallback.
    /// </summary>
    public static float[] SupportedScales;
    /// <summary>
    /// Snapped scale per type, with the same empty mark.
    /// </summary>
    private static float[] roundedPixelScale;

    private static float DeviceDPI
    {
        get { return Device.dpi; }
    }

    /// <summary>
    /// Recomputes both raw scales on every read, giving 1 and 1.5 when density is 0. At 264 dpi and
    /// a 1536 px shortest side, type 0 is 264/132*3/4 + 1536/768/4 = 1.5 + 0.5 = 2.0. Type 1 starts
    /// from a side of 1536/264*2.54 = 14.78 cm and comes to about 2.66. Using the shorter side
    /// makes orientation irrelevant.
    /// </summary>
    private static float[] pixelScale
    {
        get
        {
            return new[]
            {
                DeviceDPI != 0 ? DeviceDPI / 132 * 3 / 4 + Mathf.Min(Screen.width, Screen.height) / 768f * 1 / 4 : 1,
                DeviceDPI != 0 ? (0.375f + (Mathf.Min(Screen.width, Screen.height) / DeviceDPI * 2.54f - 4.987f) * 0.024512308f) / 2.54f * DeviceDPI / 24 : 1.5f,
            };
        }
    }

    /// <summary>
    /// Calling RoundPixelScale here fills the raw-scale cache for both types. The tablet value is
    /// the shortest side over device density, or -1 when Screen.dpi is 0.
    /// </summary>
    public static void PrintPixelScale()
    {
        float tabletValue = Screen.dpi != 0 ? Mathf.Min(Screen.width, Screen.height) / DeviceDPI : -1;
        Debug.Log("PIXEL SCALES FOR " + SystemInfo.deviceModel + " are " + pixelScale[0] + " and " + pixelScale[1] + "\nRounded PIXEL SCALES FOR " + SystemInfo.deviceModel + " are " + RoundPixelScale(0) + " and " + RoundPixelScale(1) + "\nScreen DPI = " + Screen.dpi + ", Device DPI = " + Device.dpi + ", Screen size = " + Mathf.Min(Screen.width, Screen.height) + "\nIs tablet = " + Device.IsTablet + ", tablet value = " + tabletValue);
    }

    /// <summary>
    /// Keeps the first value per type, so later screen changes are missed; a type other than 0 or 1
    /// throws.
    /// </summary>
    public static float NotRoundedPixelScale(int type = 1)
    {
        if (notRoundedPixelScale[type] == 0)
        {
            notRoundedPixelScale[type] = pixelScale[type];
        }
        return notRoundedPixelScale[type];
    }

    /// <summary>
    /// Picks the step with the smallest larger-to-smaller ratio: for a raw 2.66 the ratios to 1.5,
    /// 2, 3 and 4 are 1.77, 1.33, 1.13 and 1.50, so 3.0 wins. The best ratio starts at the raw
    /// value and every ratio is at least 1, so raw values at or below 1 give 1.0.
    /// </summary>
    private static float RoundPixelScale(int type = 1)
    {
        float rawScale = NotRoundedPixelScale(type);
        float minValue = rawScale;
        int minScaleIndex = 0; // 1.0f, default index
        for (int i = 1; i < SupportedScales.Length; ++i)
        {
            float coef = rawScale > SupportedScales[i] ? rawScale / SupportedScales[i] : SupportedScales[i] / rawScale;
            if (minValue > coef)
            {
                minValue = coef;
                minScaleIndex = i;
            }
        }

        return SupportedScales[minScaleIndex];
    }

    static Utils()
    {
        notRoundedPixelScale = new float[2];
        SupportedScales = new[] { 1.0f, 1.5f, 2.0f, 3.0f, 4.0f };
        roundedPixelScale = new float[2];
    }

    /// <summary>
    /// Computed once per type and then reused.
    /// </summary>
    public static float PixelScale(int type = 1)
    {
        if (roundedPixelScale[type] == 0)
        {
            roundedPixelScale[type] = RoundPixelScale(type);
        }
        return roundedPixelScale[type];
    }

    /*
     * Показывает, активен ли автоматический поворот экрана.
     */
    public static bool autorotateActive
    {
        get
        {
            // Android only; every read creates and disposes its Java objects and queries the
            // setting afresh.
            int autorotateMode = 0;
            using (var unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (var activity = unityClass.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    using (var rotationLock = new AndroidJavaClass("com.unityutils.RotationLockUtil"))
                    {
                        autorotateMode = rotationLock.CallStatic<int>("GetAutorotateSetting", activity);
                    }
                }
            }
            // 1 = ON, 0 = OFF.
            return autorotateMode == 1;
        }
    }

    /// <summary>
    /// Matches, ignoring case, when search follows a whitespace character or starts the text: 'a
    /// cat' and 'cat' with 'cat' match, 'bobcat' does not. search enters the pattern unescaped,
    /// so characters such as '.' or '(' act as regex syntax.
    /// </summary>
    public static bool SearchFunction(string text, string search)
    {
        return Regex.IsMatch(text, @"(\s|^)" + search, RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Works depth-first over obj and all its descendants; a null obj or child is skipped.
    /// </summary>
    public static void SetLayerRecursively(GameObject obj, int newLayer)
    {
        if (null == obj)
        {
            return;
        }
        obj.layer = newLayer;

        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

    /// <summary>
    /// Searches depth-first, checking each child's name before descending into it. A match deep
    /// under an earlier child therefore wins over a later direct child with the same name. tr
    /// itself is never compared, and null comes back when nothing matches.
    /// </summary>
    public static Transform FindChildRecursively(Transform tr, string name)
    {
        int childCount = tr.childCount;
        for (int i = 0; i < childCount; i++)
        {
            Transform child = tr.GetChild(i);
            if (child.name == name)
            {
                return child;
            }

            if (child.childCount == 0)
            {
                continue;            
            }
            Transform result = FindChildRecursively(child, name);
            if (result != null)
            {
                return result;
            }
        }

        return null;
    }

    /// <summary>
    /// Covers currentTransform and all descendants, inactive ones included. Reading
    /// renderer.materials gives each renderer its own material instances, so edits stay on these
    /// renderers.
    /// </summary>
    public static void UpdateMaterialRecursively(Transform currentTransform, Action<Material> materialAction)
    {
        if (materialAction == null)
        {
            return;
        }

        var renderers = currentTransform.GetComponentsInChildren<Renderer>(true);
        foreach (var renderer in renderers)
        {
            foreach (var material in renderer.materials)
            {
                materialAction(material);
            }
        }
    }

    /// <summary>
    /// Same walk, but over sharedMaterials, so edits change the material assets and reach every
    /// renderer that uses them.
    /// </summary>
    public static void UpdateSharedMaterialRecursively(Transform currentTransform, Action<Material> materialAction)
    {
        if (materialAction == null)
        {
            return;
        }

        var renderers = currentTransform.GetComponentsInChildren<Renderer>(true);
        foreach (var renderer in renderers)
        {
            foreach (var material in renderer.sharedMaterials)
            {
                materialAction(material);
            }
        }
    }

    /// <summary>
    /// Visits the parent before its children. childCount is read before the loop, so children that
    /// transformAction adds at this level are not visited.
    /// </summary>
    public static void UpdateTransformRecursively(Transform currentTransform, Action<Transform> transformAction)
    {
        if (transformAction == null)
        {
            return;
        }

        transformAction(currentTransform);

        var childCount = currentTransform.childCount;
        for (int i = 0; i != childCount; i++)
        {
            var child = currentTransform.GetChild(i);
            Utils.UpdateTransformRecursively(child, transformAction);
        }
    }

    /// <summary>
    /// Walks up to the root, prefixing each name: a Button under Panel under Canvas gives
    /// '/Canvas/Panel/Button'.
    /// </summary>
    public static string GetGameObjectPath(GameObject obj)
    {
        string path = "/" + obj.name;
        while (obj.transform.parent != null)
        {
            obj = obj.transform.parent.gameObject;
            path = "/" + obj.name + path;
        }
        return path;
    }

    // Делит размер в байтах на степень 1024-ки. Чем больше размер, тем больше степень, так что число становится меньше 1024.
    // Выдает строку по итогу, где указана степень вот их этого массива.
    private static readonly string[] SIZE_NAMES = { "b", "kb", "mb", "gb", "tb" };

    /// <summary>
    /// Shifts by 10 bits per order until the value is at most 1024, then divides the previous shift
    /// by 1024. So 1536 gives '1.5 kb' and 5,000,000 gives 4882/1024 = '4.8 mb'. Exactly 1024 stays
    /// '1024.0 b', negatives give '0.0 b', and 'tb' is the cap.
    /// </summary>
    public static string GetSizeString(long size)
    {
        if (size < 0) size = 0;
        int order = 0;
        while (order < SIZE_NAMES.Length - 1 && size >> (10 * order) > 1024)
        {
            order++;
        }
        float cutSize = order == 0
            ? size
            : (size >> (10 * (order - 1))) / 1024f;
        return String.Format("{0:0.0} {1}", cutSize, SIZE_NAMES[order]);
    }

    public static T CreateComponent<T>(string prefabName) where T : Component
    {
        // The prefab must sit under Resources and be a GameObject, else the cast or Instantiate
        // throws. GetComponent gives null when T is absent. This load skips UnityResourcesLoader,
        // so nothing is counted.
        GameObject m = (GameObject)Object.Instantiate(Resources.Load(prefabName));
        return m.GetComponent<T>();
    }

    public static T FindComponent<T>(string name) where T : Component
    {
        // GameObject.Find sees only active objects; a missing object gives null.
        var obj = GameObject.Find(name);
        return obj != null ? obj.GetComponent<T>() : null;
    }

    private static bool IsFilePath(string path)
    {
        // Paths with these schemes are already URLs, such as Android's jar:file streaming-assets
        // path, and the helpers below leave them alone.
        return path.StartsWith("file:") || path.StartsWith("jar:file:");
    }

    public static string AddAssetBundlePrefix(string path)
    {
        if (IsFilePath(path))
        {
            return path;
        }

        switch (Application.platform)
        {
            case RuntimePlatform.WP8Player:
                return "file:///" + path;
            default:
                return "file://" + path;
        }
    }

    public static string AddFileScheme(string path)
    {
        if (IsFilePath(path))
        {
            return path;
        }

        switch (Application.platform)
        {
            case RuntimePlatform.WP8Player:
                return "file:///" + path;
            default:
                return "file://" + path;
        }
    }

    /// <summary>
    /// A null or empty ext keeps the path; otherwise 'a/b.txt' with 'json' or '.json' gives
    /// 'a/b.json'.
    /// </summary>
    public static string ChangeExtension(string path, string ext)
    {
        if (string.IsNullOrEmpty(ext))
        {
            return path;
        }

        return System.IO.Path.ChangeExtension(path, ext);
    }

    private static string persistentDataPathAndroid = String.Empty;
    private static string otherPersistentDataPathAndroid = String.Empty;

    public static string persistentDataPath
    {
        get
        {
            // Fetched once from the activity's app-specific external files folder, with symlinks
            // resolved by getCanonicalPath; works only on Android.
            if (string.IsNullOrEmpty(persistentDataPathAndroid))
            {
                using (var player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (var activity = player.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        persistentDataPathAndroid = activity.Call<AndroidJavaObject>("getExternalFilesDir", null).Call<string>("getCanonicalPath");
                    }
                }
            }

            return persistentDataPathAndroid;
        }
    }

    public static string otherPersistentDataPath
    {
        get
        {
            // Same caching, but for the app's internal files folder.
            if (string.IsNullOrEmpty(otherPersistentDataPathAndroid))
            {
                using (var player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (var activity = player.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        otherPersistentDataPathAndroid = activity.Call<AndroidJavaObject>("getFilesDir").Call<string>("getCanonicalPath");
                    }
                }
            }

            return otherPersistentDataPathAndroid;
        }
    }

    public static string StreamingAssetBundlePath
    {
        get
        {
            // The editor reads bundles from the project's RawData folder instead of streaming
            // assets.
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.WindowsEditor:
                    return EditorAssetBundlesPath();
                default:
                    return Application.streamingAssetsPath;
            }
        }
    }

    /// <summary>
    /// 'ui/menu' becomes '&lt;base&gt;/ui/menu.unity3d'; an absolute path makes Path.Combine drop
    /// the base.
    /// </summary>
    public static string GetAssetBundlesPath(string path)
    {
        switch (Application.platform)
        {
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.WindowsEditor:
                string streamingAssetBundlePath = EditorAssetBundlesPath();
                path = Path.Combine(streamingAssetBundlePath, path);
                break;
            default:
                path = Path.Combine(Application.streamingAssetsPath, path);
                break;
        }

        path += ".unity3d";

        return path;
    }

    public static string EditorAssetBundlesPath()
    {
        // In the editor, dataPath is the project's Assets folder, so its parent is the project
        // root. '/p/Assets' gives '/p/RawData/AssetBundles/MacOSX' on either editor platform.
        string path = GetParentDirectory(Application.dataPath, 1);
        path = Path.Combine(path, "RawData");
        path = Path.Combine(path, "AssetBundles");
        path = Path.Combine(path, "MacOSX");
        return path;
    }

    public static string EditorAssetsPath()
    {
        string path = GetParentDirectory(Application.dataPath, 1);
        path = Path.Combine(path, "RawData");
        path = Path.Combine(path, "AssetBundles");
        path = Path.Combine(path, "MacOSX");
        return path;
    }

    /// <summary>
    /// Strips one trailing segment per recursion: '/a/b/c' with 2 gives '/a'. A count below 1 or an
    /// empty path returns path unchanged. Going past the root yields null from
    /// Path.GetDirectoryName.
    /// </summary>
    public static string GetParentDirectory(string path, int parentCount)
    {
        if (string.IsNullOrEmpty(path) || parentCount < 1)
        {
            return path;
        }
        string parentPath = Path.GetDirectoryName(path);
        if (--parentCount > 0)
        {
            return GetParentDirectory(parentPath, parentCount);
        }
        return parentPath;
    }

    /// <summary>
    /// Returns null for file: and jar:file: URLs, which it does not check. Otherwise it returns
    /// false, after calling falseAction, when path is empty or missing. falseAction must not be
    /// null whenever the result is false.
    /// </summary>
    public static bool? IsFileExists(string path, Action falseAction)
    {
        if (IsFilePath(path))
        {
            return null;
        }

        bool isExists = !string.IsNullOrEmpty(path);
        if (isExists && !IsFileExists(path))
        {
            isExists = false;
        }

        if (!isExists)
        {
            falseAction();
        }

        return isExists;
    }

    /// <summary>
    /// Java helper created on the first jar:file check and kept for the rest of the run.
    /// </summary>
    private static AndroidJavaObject _filePlugin;

    public static bool IsFileExists(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        // jar:file paths point inside the Android package, where File.Exists can't look, so the
        // Java helper answers instead.
        if (path.StartsWith("jar:file:"))
        {
            if (_filePlugin == null)
            {
                using (var _class = new AndroidJavaClass("com.vitotechnology.common.FilePlugin"))
                {
                    _filePlugin = _class.CallStatic<AndroidJavaObject>("getInstance", new object[0]);
                }
            }
            return _filePlugin.Call<bool>("Exists", new object[] { path });
        }
        return File.Exists(path);
    }

    public static void CopyFileFromStreamingAssets(string sourceFilePath, string destFilePath)
    {
        // Android streaming assets live inside the package, so they're read through
        // LoadBinaryFromStreamingAssets and then written out. A failed read passes null to
        // WriteAllBytes, which throws. Elsewhere File.Copy throws if destFilePath already exists.
        if (Application.platform == RuntimePlatform.Android)
        {
            var byteData = Utils.LoadBinaryFromStreamingAssets(sourceFilePath);
            WriteAllBytes(destFilePath, byteData);
        }
        else
        {
            File.Copy(sourceFilePath, destFilePath);
        }
    }

    /// <summary>
    /// Thin wrappers over System.IO.File; exceptions such as a missing file reach the caller.
    /// </summary>
    public static string ReadAllText(string path)
    {
        return File.ReadAllText(path);
    }

    public static string ReadAllText(string path, System.Text.Encoding encoding)
    {
        return File.ReadAllText(path, encoding);
    }

    public static void WriteAllText(string path, string contents)
    {
        File.WriteAllText(path, contents);
    }

    public static byte[] ReadAllBytes(string path)
    {
        return File.ReadAllBytes(path);
    }

    public static void WriteAllBytes(string path, byte[] bytes)
    {
        File.WriteAllBytes(path, bytes);
    }

    public static string LoadTextFromStreamingAssets(string path)
    {
        // URL paths are fetched with WWW while the calling thread spins until the request is done;
        // an error gives null.
        if (path.Contains("://"))
        {
            var request = new WWW(path);
            while (!request.isDone) { }
            if (request.error != null) return null;
            return request.text;
        }
        else
        {
            string data;
            try
            {
                data = Utils.ReadAllText(path);
            }
            catch
            {
                // Any read failure turns into null, the same as a WWW error, so null is the only
                // failure signal.
                data = null;
            }
            return data;
        }
    }

    public static byte[] LoadBinaryFromStreamingAssets(string path)
    {
        // Follows the same scheme as the text loader, but returns bytes, with null on any WWW
        // error or read failure.
        if (path.Contains("://"))
        {
            var request = new WWW(path);
            while (!request.isDone) { }
            if (request.error != null) return null;
            return request.bytes;
        }
        else
        {
            byte[] data;
            try
            {
                data = Utils.ReadAllBytes(path);
            }
            catch
            {
                data = null;
            }
            return data;
        }
    }

    /// <summary>
    /// Creates destDirName if needed and overwrites files already there. With copySubDirs, each
    /// subfolder is copied recursively into a same-named folder under destDirName.
    /// </summary>
    public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
    {
        DirectoryInfo dir = new DirectoryInfo(sourceDirName);
        DirectoryInfo[] dirs = dir.GetDirectories();

        if (!dir.Exists)
        {
            throw new DirectoryNotFoundException(
                "Source directory does not exist or could not be found: "
                + sourceDirName);
        }

        if (!Directory.Exists(destDirName))
        {
            Directory.CreateDirectory(destDirName);
        }

        FileInfo[] files = dir.GetFiles();
        foreach (FileInfo file in files)
        {
            string tempPath = Path.Combine(destDirName, file.Name);
            file.CopyTo(tempPath, true);
        }

        if (copySubDirs)
        {
            foreach (DirectoryInfo subdir in dirs)
            {
                string tempPath = Path.Combine(destDirName, subdir.Name);
                DirectoryCopy(subdir.FullName, tempPath, copySubDirs);
            }
        }
    }

    /// <summary>
    /// template filters file names at every level. This folder's files come first, then each
    /// subfolder's, depth-first, so '*.json' collects every JSON file in the tree.
    /// </summary>
    public static string[] GetAllFiles(string targetDirectory, string template = "*")
    {
        List<string> paths = new List<string>(Directory.GetFiles(targetDirectory, template));

        string[] directories = Directory.GetDirectories(targetDirectory);
        foreach (string directory in directories)
        {
            string[] temp = GetAllFiles(directory, template);
            paths.AddRange(temp);
        }

        return paths.ToArray();
    }
}
