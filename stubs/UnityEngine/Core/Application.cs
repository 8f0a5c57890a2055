// Stand-in for UnityEngine.Application: an Android player whose folders are on this machine (settings in stub-conventions).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public static class Application
    {
        static string assetsPath, runPath, persistentPath, cachePath;
        static readonly List<string> openedURLs = new List<string>();

        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        // Kept as the start and the app set them; the stand-in does not use them. The phone is on a local network.
        public static string productName { get; set; } = "App";
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        // Every URL that OpenURL was asked to open, in order, and whether Quit was called.
        public static IList<string> OpenedURLs { get { return openedURLs; } }
        public static bool HasQuit { get; private set; }

        // The Assets folder: STUB_ASSETS_PATH, else the first folder holding Assets/ found walking up
        // from the program's folder, then from the current folder.
        public static string dataPath
        {
            get
            {
                if (assetsPath != null) return assetsPath;
                string setting = Environment.GetEnvironmentVariable("STUB_ASSETS_PATH");
                if (!string.IsNullOrEmpty(setting)) return assetsPath = Path.GetFullPath(setting);
                foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                    for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                        if (Directory.Exists(Path.Combine(d.FullName, "Assets")))
                            return assetsPath = Path.Combine(d.FullName, "Assets");
                return assetsPath = Path.GetFullPath("Assets");
            }
        }

        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static string persistentDataPath { get { return persistentPath ?? (persistentPath = RunFolder("STUB_PERSISTENT_PATH", "persistent")); } }
        public static string temporaryCachePath { get { return cachePath ?? (cachePath = RunFolder("STUB_CACHE_PATH", "cache")); } }

        static string RunFolder(string setting, string name)
        {
            string path = Environment.GetEnvironmentVariable(setting);
            if (string.IsNullOrEmpty(path))
            {
                if (runPath == null) runPath = Path.Combine(Path.GetTempPath(), "app-run-" + Guid.NewGuid().ToString("N"));
                path = Path.Combine(runPath, name);
            }
            path = Path.GetFullPath(path);
            Directory.CreateDirectory(path);
            return path;
        }

        internal static void ClearRecords()
        {
            lock (openedURLs) openedURLs.Clear();
            HasQuit = false;
        }

        public static void OpenURL(string url)
        {
            lock (openedURLs) openedURLs.Add(url);
            Console.WriteLine("Application.OpenURL: " + url);
        }

        public static void Quit()
        {
            Console.WriteLine("Application.Quit");
            HasQuit = true;
            PlayerPrefs.Save();
            EngineHost.SendToAll("OnApplicationQuit", null);
        }

        // Builds the scene with the builder the host registered, at the start of the next frame.
        public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
        {
            AsyncOperation operation = new AsyncOperation();
            EngineHost.Post(() =>
            {
                if (!EngineHost.TryLoadScene(levelName))
                    Debug.LogError("Level '" + levelName + "' couldn't be loaded because it has not been added to the build settings.");
                operation.Complete();
            });
            return operation;
        }

        // Nothing is drawn, so the capture is a blank PNG of the screen's size in the persistent folder.
        public static void CaptureScreenshot(string filename)
        {
            File.WriteAllBytes(Path.Combine(persistentDataPath, filename), BlankPng(Screen.width, Screen.height));
        }

        static byte[] BlankPng(int width, int height)
        {
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            ImageHeader.WriteInt(header, 0, width);
            ImageHeader.WriteInt(header, 4, height);
            header[8] = 8;
            ImageHeader.WriteChunk(png, "IHDR", header);
            MemoryStream pixels = new MemoryStream();
            using (ZLibStream z = new ZLibStream(pixels, CompressionLevel.Fastest, true))
            {
                byte[] row = new byte[width + 1];
                for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
            }
            ImageHeader.WriteChunk(png, "IDAT", pixels.ToArray());
            ImageHeader.WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
    }
}
