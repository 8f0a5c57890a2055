// Stand-in for the texture loader plug-in of src/Evrerel/Android/QLoaderImpl.cs: reads PNG and PVR (version 3) sizes and answers its callbacks; uploads no pixels.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine.Java
{
    [JavaClass("TextureLoaderPlugin")]
    internal class TextureLoaderPlugin
    {
        private const int FormatRGBA32 = 4;

        private static TextureLoaderPlugin loader;
        private readonly int[] pictureSize = new int[2];
        private string[] dataLoadedCallback;
        private string[] textureLoadedCallback;

        public static TextureLoaderPlugin instance()
        {
            if (loader == null)
            {
                loader = new TextureLoaderPlugin();
            }
            return loader;
        }

        public void SetDataLoadedCallback(string gameObjectName, string methodName)
        {
            dataLoadedCallback = new string[] { gameObjectName, methodName };
        }

        public void SetTextureLoadedCallback(string gameObjectName, string methodName)
        {
            textureLoadedCallback = new string[] { gameObjectName, methodName };
        }

        public bool FileExists(string path)
        {
            return File.Exists(LocalPath(path));
        }

        // path has no extension: the picture is the file of that name with any extension; the size is
        // that of the largest mip level that fits desiredSize.
        public bool LoadTextureData(string path, int desiredSize, bool sync)
        {
            int width = 0;
            int height = 0;
            string local = LocalPath(path);
            string folder = Path.GetDirectoryName(local);
            string file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(local) + ".*").FirstOrDefault() : null;
            if (file != null)
            {
                byte[] header = new byte[32];
                using (FileStream stream = File.OpenRead(file))
                {
                    stream.ReadAtLeast(header, header.Length, false);
                }
                if (header[1] == 'P' && header[2] == 'N' && header[3] == 'G')
                {
                    width = header[16] << 24 | header[17] << 16 | header[18] << 8 | header[19];
                    height = header[20] << 24 | header[21] << 16 | header[22] << 8 | header[23];
                }
                else if (BitConverter.ToUInt32(header, 0) == 0x03525650)
                {
                    height = BitConverter.ToInt32(header, 24);
                    width = BitConverter.ToInt32(header, 28);
                }
                while (Math.Max(width, height) > desiredSize && Math.Min(width, height) > 1)
                {
                    width /= 2;
                    height /= 2;
                }
            }
            bool loaded = width > 0 && height > 0;
            pictureSize[sync ? 1 : 0] = width;
            if (!sync)
            {
                UnityPlayer.UnitySendMessage(dataLoadedCallback[0], dataLoadedCallback[1], width + " " + height + " " + FormatRGBA32 + " " + (loaded ? 0 : 1));
            }
            return loaded;
        }

        public int GetPictureSize(bool sync)
        {
            return pictureSize[sync ? 1 : 0];
        }

        public int GetFormat(bool sync)
        {
            return FormatRGBA32;
        }

        public bool LoadTexture(int textureID, bool mipmap, bool sync)
        {
            if (!sync)
            {
                UnityPlayer.UnitySendMessage(textureLoadedCallback[0], textureLoadedCallback[1], "0");
            }
            return true;
        }

        public bool Free(int textureID)
        {
            return true;
        }

        public bool Reset()
        {
            return true;
        }

        private static string LocalPath(string path)
        {
            return path.StartsWith("file://") ? new Uri(path).LocalPath : path;
        }
    }
}
