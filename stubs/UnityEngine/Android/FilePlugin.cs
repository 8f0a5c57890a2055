// Stand-in for com.vitotechnology.common.FilePlugin: a jar:file path inside the app package's assets is looked up in the StreamingAssets folder.
using System.IO;

namespace UnityEngine.Java
{
    [JavaClass("com.vitotechnology.common.FilePlugin")]
    internal class FilePlugin
    {
        private const string AssetsInPackage = "!/assets/";

        private static FilePlugin instance;

        public static FilePlugin getInstance()
        {
            if (instance == null)
            {
                instance = new FilePlugin();
            }
            return instance;
        }

        public bool Exists(string path)
        {
            int assets = path.IndexOf(AssetsInPackage);
            return assets >= 0 && File.Exists(Path.Combine(Application.streamingAssetsPath, path.Substring(assets + AssetsInPackage.Length)));
        }
    }
}
