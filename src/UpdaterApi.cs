/*
 * Extraction runs on a worker thread while a hidden runner component checks once per frame whether
 * it has finished, then passes the result to the caller's callback on Unity's main thread. Store
 * settings are read once from a platform-specific JSON file under streaming assets and kept in
 * static fields. File names, server addresses and per-product versions are all served from those
 * fields. Text-to-speech goes through a singleton created on first use, which forwards rate,
 * pitch, volume and speaking to an implementation object, here one that drives an Android plugin
 * through JNI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MiniJSON;
using UnityEngine;


/// <summary>
/// Each instance owns one worker thread, started by its constructor; result and ErrorString are
/// written on that thread and are read by ExtractCoroutine only after WaitForComplete ends.
/// </summary>
public class ThreadedExtractor
{
    // Aux MonoBehaviour component for running the coroutines
    class ThreadedExtractorRunner : MonoBehaviour { }
    /// <summary>
    /// Created on the first Extract call and reused by every later one; ExtractCoroutine starts
    /// WaitForComplete on it, so it must exist before that coroutine runs.
    /// </summary>
    private static MonoBehaviour _runner = null;
    /// <summary>
    /// Set as the worker's very last step, after result has its final value, so once it is true the
    /// result no longer changes; volatile, so the thread that sees it true also sees that result.
    /// </summary>
    private volatile bool _isDone;

    public enum ExtractResult
    {
        NotReady,
        Extracted,
        ErrorBadArchive,
        ErrorUndefined
    }

    public enum ExtractMode
    {
        FileMode,
        FolderMode
    }

    public string ErrorString;
    /// <summary>
    /// Starts as NotReady, the enum's default, and becomes Extracted or one of the errors when the
    /// worker ends.
    /// </summary>
    public ExtractResult result;

    public ThreadedExtractor(string srcPath, string dstPath, ExtractMode mode)
    {
        // The worker settles the result in two passes: the extraction itself, then, only if that
        // fails, an archive test that narrows the error.
        var thread = new Thread(() => {
            try {
                // FolderMode unpacks through ExtractFiles; every other mode goes through
                // UnzipFile.
                if (mode == ExtractMode.FolderMode)
                {
                    Evrerel.Zip.ExtractFiles(srcPath, dstPath);
                }
                else
                {
                    Evrerel.Zip.UnzipFile(srcPath, dstPath);
                }
                result = ExtractResult.Extracted;
            }
            catch (Exception ex) {
                // Any exception from either extraction call lands here, and its message is kept
                // for the caller.
                ErrorString = ex.Message;
                result = ExtractResult.ErrorUndefined;
                Debug.Log("ThreadedExtractor.ThreadedExtractor exception: " + ex.Message);
            }

            // need to decide between undefined and bad archive error
            if (result == ExtractResult.ErrorUndefined)
            {
                try {
                    // A test returning false relabels the failure as ErrorBadArchive, while a test
                    // returning true leaves ErrorUndefined, meaning the archive reads fine but
                    // extraction failed for some other reason.
                    if (!Evrerel.Zip.TestArchive(srcPath))
                    {
                        result = ExtractResult.ErrorBadArchive;
                        Debug.Log("TestArchive " + srcPath + " failed");
                    }
                }
                catch (Exception ex) {
                    // If the test itself throws, the result stays ErrorUndefined and ErrorString
                    // now holds the test's message instead of the extraction's.
                    ErrorString = ex.Message;
                    Debug.Log("ThreadedExtractor.ThreadedExtractor exception: " + ex.Message);
                }
            }

            _isDone = true;
        });

        // The thread is never joined; completion is seen only through _isDone.
        thread.Start();
    }

    /// <summary>
    /// Each call starts its own coroutine and worker thread on the single shared runner, so several
    /// extractions can run at once. onFinish is invoked from the coroutine on the main thread, one
    /// or more frames after the call.
    /// </summary>
    public static void Extract(string srcPath, string dstPath, ExtractMode mode, Action<ExtractResult> onFinish) {
        if (_runner == null) {
            var go = new GameObject();
            _runner = go.AddComponent<ThreadedExtractorRunner>();
            go.name = "Extractor";
			go.hideFlags = HideFlags.HideInInspector;
        }

        _runner.StartCoroutine(ExtractCoroutine (srcPath, dstPath, mode, onFinish));
    }

    /// <summary>
    /// Creating the ThreadedExtractor starts its thread at once, so waiting begins immediately.
    /// </summary>
    public static IEnumerator ExtractCoroutine (string srcPath, string dstPath, ExtractMode mode, Action<ExtractResult> onFinish)
    {
        ThreadedExtractor extractAction = new ThreadedExtractor(srcPath, dstPath, mode);
        yield return _runner.StartCoroutine(extractAction.WaitForComplete ());

        // Runs after every extraction, successful or not, and before the callback.
        SetNoBackupFlag (dstPath);

        //  call back when everythings complete
        onFinish(extractAction.result);
    }

    private static void SetNoBackupFlag(string dstPath)
    {
    }

    // Helper method to conform to the Coroutine return value
    public IEnumerator WaitForComplete ()
    {
        // The loop ends in the first frame that sees the worker's flag set.
        while (!_isDone)
        {
            yield return null; // null means 'wait for a frame'
        }
    }

}



/// <summary>
/// Every public member calls InitStore first, so the config is read on first use; after one
/// successful read the values stay fixed.
/// </summary>
public static class TuneStore
{

    private static bool _storeInitialized = false;

    private static string _storePrefsName = string.Empty;
    private static string _storeFileName = string.Empty;
    private static string _storeFilesURL = string.Empty;
    private static string _storageURL = string.Empty;

    private static string _productName = string.Empty;
    private static string _productNameSuffix = string.Empty;
    private static string _specialSuffix = string.Empty;

    /// <summary>
    /// Maps a product ID to its content version; InitStore fills it from the config's versions
    /// object.
    /// </summary>
    private static Dictionary<string, int> productVersions;

    private static string PlatformSuffix {
        get {
            return "android";
        }
    }

    public static bool HasSpecialSuffix {
        get { InitStore(); return !string.IsNullOrEmpty(_specialSuffix); }
    }

    public static string SpecialSuffix {
        get { InitStore(); return _specialSuffix; }
    }

    /// <summary>
    /// Built once and then cached. For example, ProductName "Sky" with suffix "Pro" gives
    /// "SkyPro_StorePrefs_android.json", and an empty suffix gives "Sky_StorePrefs_android.json".
    /// </summary>
    public static string StorePrefsName {
        get {
            InitStore();
            if (string.IsNullOrEmpty(_storePrefsName)) {
                _storePrefsName = _productName;
                if (!string.IsNullOrEmpty(_productNameSuffix)) {
                    _storePrefsName += _productNameSuffix;
                }
                _storePrefsName += "_StorePrefs";

                _storePrefsName += "_" + PlatformSuffix;
                _storePrefsName += ".json";
            }
            return _storePrefsName;
        }
    }

    /// <summary>
    /// Uses the same pattern as StorePrefsName with "_Store": "Sky" plus "Pro" gives
    /// "SkyPro_Store_android.json".
    /// </summary>
    public static string StoreFileName {
        get {
            InitStore();
            if (string.IsNullOrEmpty(_storeFileName)) {
                _storeFileName = _productName;
                if (!string.IsNullOrEmpty(_productNameSuffix)) {
                    _storeFileName += _productNameSuffix;
                }
                _storeFileName += "_Store";

                _storeFileName += "_" + PlatformSuffix;
                _storeFileName += ".json";
            }
            return _storeFileName;
        }
    }

    public static string StoreServerURL {
        get { InitStore(); return _storeFilesURL; }
    }

    public static string StorageURL {
        get { InitStore(); return _storageURL; }
    }

    /// <summary>
    /// Returns -1 when the ID is missing from the versions table and the configured number
    /// otherwise; for example, an entry "moon": 3 yields 3.
    /// </summary>
    public static int GetProductVersion(string productID)
    {
        InitStore();
        int version = 0;
        if (!productVersions.TryGetValue(productID, out version)) {
            version = -1;
        }
        return version;
    }

    public static void InitStore()
    {
        // The flag is set only at the end, so a parse failure leaves it false, and the next call
        // reads and parses the file again.
        if (_storeInitialized) return;


        // With PlatformSuffix fixed to android, this reads Store/TuneStore_android.json under the
        // streaming assets path.
        string storeFilename = string.Format("TuneStore_{0}.json", PlatformSuffix);
        string configPath = System.IO.Path.Combine(Application.streamingAssetsPath, System.IO.Path.Combine("Store", storeFilename));
        string configText = Utils.LoadTextFromStreamingAssets(configPath);
        var configJSONObj = MiniJSON.Json.Deserialize(configText) as Dictionary<string, object>;
        if (configJSONObj == null) {
            Debug.LogError("Error parsing " + storeFilename);
            return;
        }

        // ProductName, ProductNameSuffix, StorageURL, StoreFilesURL and versions are read through
        // the indexer, which throws KeyNotFoundException if a key is absent; SpecialSuffix alone
        // is optional.
        _productName = configJSONObj["ProductName"] as string;
        _productNameSuffix = configJSONObj["ProductNameSuffix"] as string;

        _storageURL = configJSONObj["StorageURL"] as string;
        _storeFilesURL = configJSONObj["StoreFilesURL"] as string;

        if (configJSONObj.ContainsKey("SpecialSuffix"))
        {
            _specialSuffix = configJSONObj["SpecialSuffix"] as string;
        }

        // parse versions
        var versionsDict = configJSONObj["versions"] as Dictionary<string, object>;
        productVersions = new Dictionary<string, int>();
        foreach (string key in versionsDict.Keys)
        {
            // MiniJSON returns numbers as long or double, and Convert.ToInt32 accepts both, so 3
            // and 3.0 each become 3.
            var versionItem = Convert.ToInt32(versionsDict[key]);
            productVersions.Add(key, versionItem);
        }

        _storeInitialized = true;
    }

}

/// <summary>
/// Every member passes its call straight through to impl.
/// </summary>
public class TextToSpeech
{
    private static TextToSpeech instance;

    private ITextToSpeechImpl impl;

    public static TextToSpeech Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new TextToSpeech();
            }
            return instance;
        }
    }

    private TextToSpeech()
    {
        // Building the Android implementation connects to the speech plugin immediately, so the
        // first access to Instance does that setup.
        impl = new TextToSpeechAndroidImpl();
    }

    public float SpeechRate
    {
        get { return impl.SpeechRate; }
        set { impl.SpeechRate = value; }
    }

    public float Pitch
    {
        get { return impl.Pitch; }
        set { impl.Pitch = value; }
    }

    public float Volume
    {
        get { return impl.Volume; }
        set { impl.Volume = value; }
    }

    public void Speak(string text, string localeId)
    {
        impl.Speak(text, localeId);
    }

    public bool IsAvailable()
    {
        return impl.IsAvailable();
    }

}

public class TextToSpeechAndroidImpl : ITextToSpeechImpl
{
    /// <summary>
    /// This flag is read only in the constructor. It must therefore be set before the first
    /// instance is built, which happens on the first TextToSpeech.Instance access.
    /// </summary>
    public static bool UseGoogleEngine = false;
    private UnityEngine.AndroidJavaObject _plugin;
    private bool isDisposed = false;

    public TextToSpeechAndroidImpl()
    {
        // The class and activity handles are temporary and released by the using blocks; only
        // _plugin, the shared object returned by getInstance, is kept.
        using (var pluginClass = new AndroidJavaClass("com.renranix.common.TextToSpeechPlugin"))
        {
            using (var playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (var activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    _plugin = pluginClass.CallStatic<AndroidJavaObject>("getInstance");
                    if (UseGoogleEngine)
                    {
                        _plugin.Call("setPreferredEnginePackageName", "com.google.android.tts");
                    }
                    // start receives the current Unity activity, and its boolean return value is
                    // not used.
                    _plugin.Call<bool>("start", activity);
                }
            }
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Cleanup runs once, and later calls return at the isDisposed check. It stops speech, releases
    /// the Java reference and clears _plugin; after that, getters return 0 and setters and Speak do
    /// nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (isDisposed)
            return;

        if (_plugin != null)
        {
            _plugin.Call("stop");
            _plugin.Dispose();
            _plugin = null;
        }

        isDisposed = true;
    }

    public float SpeechRate
    {
        get
        {
            if (_plugin == null)
                return 0.0f;

            return _plugin.Call<float>("getSpeechRate");
        }
        set
        {
            if (_plugin == null)
                return;

            _plugin.Call("setSpeechRate", value);
        }
    }

    public float Pitch
    {
        get
        {
            if (_plugin == null)
                return 0.0f;

            return _plugin.Call<float>("getPitch");
        }
        set
        {
            if (_plugin == null)
                return;

            _plugin.Call("setPitch", value);
        }
    }

    public float Volume
    {
        get
        {
            if (_plugin == null)
                return 0.0f;

            return _plugin.Call<float>("getVolume");
        }
        set
        {
            if (_plugin == null)
                return;

            _plugin.Call("setVolume", value);
        }
    }

    public void Speak(string text, string localeId)
    {
        if (_plugin == null)
            return;

        // Null or empty text returns here, before any call reaches Java.
        if (string.IsNullOrEmpty(text))
            return;

        // Only the text is sent to the plugin, and the boolean it returns is not used.
        _plugin.Call<bool>("speak", text); 
    }

    public bool IsAvailable()
    {
        return true;
    }

}

/// <summary>
/// Implements the same interface without native calls: the settings are plain fields starting at 1,
/// and Speak writes the text to the Unity log without using localeId.
/// </summary>
public class TextToSpeechFakeImpl : ITextToSpeechImpl
{
    private float _speechrate = 1.0f;
    private float _pitch = 1.0f;
    private float _volume = 1.0f;

    public TextToSpeechFakeImpl()
    {
    }

    public float SpeechRate
    {
        get { return _speechrate; }
        set { _speechrate = value; }
    }

    public float Pitch
    {
        get { return _pitch; }
        set { _pitch = value; }
    }

    public float Volume
    {
        get { return _volume; }
        set { _volume = value; }
    }

    public void Speak(string text, string localeId)
    {
        Debug.Log(text);
    }

    public bool IsAvailable()
    {
        return true;
    }
}
