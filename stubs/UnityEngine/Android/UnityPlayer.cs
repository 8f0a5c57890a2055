// Stand-in for com.unity3d.player.UnityPlayer and the phone's activity reached through it (files, intent, screen, packages).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Java
{
    [JavaClass("com.unity3d.player.UnityPlayer")]
    internal class UnityPlayer
    {
        public static Activity currentActivity = new Activity();

        // What a Java plug-in calls to answer: delivered on the main thread at the next frame.
        public static void UnitySendMessage(string gameObjectName, string methodName, string message)
        {
            EngineHost.Post(() =>
            {
                GameObject target = GameObject.Find(gameObjectName);
                if (target != null)
                {
                    target.SendMessage(methodName, message ?? string.Empty);
                }
                else
                {
                    Debug.Log("UnitySendMessage: object " + gameObjectName + " not found");
                }
            });
        }
    }

    internal class Activity
    {
        private readonly Intent intent = new Intent();

        public JavaFile getExternalFilesDir(string type)
        {
            return JavaFile.Folder(type == null ? Application.persistentDataPath : Path.Combine(Application.persistentDataPath, type));
        }

        /// <summary>
        /// Android gives app-internal storage here, apart from the external files folder; this stub
        /// nests it as "files" under persistentDataPath, which getExternalFilesDir(null) also
        /// returns.
        /// </summary>
        public JavaFile getFilesDir()
        {
            return JavaFile.Folder(Path.Combine(Application.persistentDataPath, "files"));
        }

        public Intent getIntent()
        {
            return intent;
        }

        /// <summary>
        /// Android returns the app's Application object, not the activity itself; this stub returns
        /// the same activity.
        /// </summary>
        public Activity getApplicationContext()
        {
            return this;
        }

        public ActivityResources getResources()
        {
            return new ActivityResources();
        }

        public PackageManager getPackageManager()
        {
            return new PackageManager();
        }
    }

    internal class JavaFile
    {
        private readonly string path;

        private JavaFile(string path)
        {
            this.path = path;
        }

        internal static JavaFile Folder(string path)
        {
            Directory.CreateDirectory(path);
            return new JavaFile(path);
        }

        public string getCanonicalPath()
        {
            return Path.GetFullPath(path);
        }
    }

    // The intent that started the app: no data when started from the launcher.
    internal class Intent
    {
        private string data;

        public string getDataString()
        {
            return data;
        }

        public Intent setData(string uri)
        {
            data = uri;
            return this;
        }
    }

    internal class ActivityResources
    {
        public DisplayMetrics getDisplayMetrics()
        {
            return new DisplayMetrics();
        }
    }

    internal class DisplayMetrics
    {
        public int widthPixels = Screen.width;
        public float density = Screen.dpi / 160f;
    }

    internal class PackageManager
    {
        /// <summary>
        /// The flags are ignored and only the packages named in STUB_INSTALLED_PACKAGES are listed,
        /// where Android lists every installed package.
        /// </summary>
        public JavaList getInstalledPackages(int flags)
        {
            JavaList packages = new JavaList();
            foreach (string id in AndroidBridge.Setting("STUB_INSTALLED_PACKAGES", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                packages.items.Add(new PackageInfo(id.Trim()));
            }
            return packages;
        }
    }

    internal class PackageInfo
    {
        public string packageName;

        internal PackageInfo(string packageName)
        {
            this.packageName = packageName;
        }
    }

    internal class JavaList
    {
        internal readonly List<object> items = new List<object>();

        public int size()
        {
            return items.Count;
        }

        public object get(int index)
        {
            return items[index];
        }
    }
}
