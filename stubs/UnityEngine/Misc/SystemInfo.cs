// Stand-in for Unity's SystemInfo, Handheld and LayerMask: the stand-in phone's plain values, vibration recorded and printed, layer names.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceModel { get { return "Stand-in Phone"; } }
        public static string operatingSystem { get { return "Android OS 8.0.0 / API-26 (stand-in)"; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static string processorType { get { return RuntimeInformation.ProcessArchitecture.ToString(); } }
        public static int graphicsMemorySize { get { return 512; } }
        public static int graphicsDeviceID { get { return 0; } }
        public static int graphicsDeviceVendorID { get { return 0; } }
        public static string graphicsDeviceVersion { get { return "OpenGL ES 3.0 (stand-in)"; } }
        public static int graphicsPixelFillrate { get { return -1; } }
        public static int graphicsShaderLevel { get { return 35; } }
        public static bool supportsComputeShaders { get { return false; } }
        public static bool supportsRenderTextures { get { return true; } }
        public static bool supportsAccelerometer { get { return false; } }
        public static bool supportsGyroscope { get { return false; } }
        public static bool supportsLocationService { get { return true; } }
    }

    public static class Handheld
    {
        // How many times the phone was asked to vibrate.
        public static int vibrations { get; private set; }

        public static void Vibrate()
        {
            vibrations++;
            Console.WriteLine("Handheld.Vibrate");
        }
    }

    public struct LayerMask
    {
        // Unity's built-in layers; the project's own layers take the free numbers from 8 in the
        // order their names are first asked for.
        static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };

        public static int NameToLayer(string layerName)
        {
            lock (layers)
            {
                int index = layers.IndexOf(layerName);
                if (index >= 0 || string.IsNullOrEmpty(layerName)) return index;
                if (layers.Count >= 32) return -1;
                layers.Add(layerName);
                return layers.Count - 1;
            }
        }
    }
}
