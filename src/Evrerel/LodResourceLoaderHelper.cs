/*
 * Holds the loader's configurable defaults and builds the paths and URIs where a named resource is
 * looked for: Unity resources, asset bundles and files under streaming assets, a server, or the
 * persistent data folder. The path builders pass the name through
 * InsertResourceTypeBeforeLastIfNeeded. For a Mesh or GameObject type, that call moves the file
 * name under a Mesh or Prefab folder and drops its extension. File paths then get the given
 * format, or DefaultTextureFileFormat, as their extension; the constructor picks that default per
 * platform.
 */
using System.IO;
using UnityEngine;

namespace Evrerel
{
    public class LodResourceLoaderHelper
    {
        public LodResourceLoaderHelper()
        {
			// Source types in the order they are meant to be tried for meshes. Textures also allow
			// loose files in streaming assets and in local storage.
			MeshSourceTypePriorityList = new ResourceSourceType[]
			{ 
				ResourceSourceType.UnityResource, 
				ResourceSourceType.StreamingAssetsAssetBundle,
				ResourceSourceType.LocalAssetBundle 
			};
			TextureSourceTypePriorityList = new ResourceSourceType[]
			{ 
				ResourceSourceType.UnityResource, 
				ResourceSourceType.StreamingAssetsAssetBundle,
				ResourceSourceType.StreamingAssetsFile,
				ResourceSourceType.LocalAssetBundle,
				ResourceSourceType.LocalFile
			};

            DefaultMeshSourceType = null;
            DefaultTextureSourceType = null;

			DefaultServerPrefix =  "http://cdn.example";

			// Platforms not listed below keep an empty format.
			string defaultTextureFileFormat = string.Empty;
			switch (Application.platform)
			{
				case RuntimePlatform.IPhonePlayer:
				{
					defaultTextureFileFormat = "pvr";
				}
				break;
				case RuntimePlatform.Android:
				{
					defaultTextureFileFormat = "pvr";
				}
				break;
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
				{
					defaultTextureFileFormat = "pvr";
				}
				break;
			}
			DefaultTextureFileFormat = defaultTextureFileFormat;

            ResourceLODLookupEnabled = true;
            // LOD numbers 0 to 16, in ascending order.
            ResourceLookupSortedLODList = new int[]
            { 
				0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16
            };

			// Each name maps to a shader property through GetShaderTextureName; for example,
			// "Night" becomes "_NightTex".
			MaterialTextureNames = new string[]
			{
				"Main",
				"Night",
				"Clouds",
				"Bump",
				"CloudsGlossLight",
				"Detail",
				"DetailL",
				"DetailR",
				"Shadow",
				"Flow",
				"Activity",
				"FlowActivity",
				"Light"
			};

			DefaultMaterialTextureOffset = null;
			DefaultMaterialTextureScale = null;
        }

        public ResourceSourceType[] MeshSourceTypePriorityList
        {
            get;
            set;
        }

		public ResourceSourceType[] TextureSourceTypePriorityList
		{
			get;
			set;
		}
		
		public ResourceSourceType? DefaultMeshSourceType
        {
            get;
            set;
        }

		public ResourceSourceType? DefaultTextureSourceType
		{
			get;
			set;
		}

		public string DefaultServerPrefix
        {
			get;
			set;
        }

		public string DefaultTextureFileFormat
		{
			get;
			set;
		}

		public bool ResourceLODLookupEnabled
        {
            get;
            set;
        }

        public int[] ResourceLookupSortedLODList
        {
            get;
            set;
        }

		public string[] MaterialTextureNames
        {
            get;
            set;
        }
		
		public Vector2? DefaultMaterialTextureOffset
		{
			get;
			set;
		}
		
		public Vector2? DefaultMaterialTextureScale
		{
			get;
			set;
		}

		/// <summary>
		/// Appends the LOD as at least two digits: "Earth" with 3 gives "Earth03", and with 12
		/// gives "Earth12". A null LOD leaves the name unchanged. The type argument does not affect
		/// the result.
		/// </summary>
		public string CombineNameWithLOD(string name, int? lod, System.Type t = null)
		{
			if (lod != null)
			{
				name += lod.Value.ToString("00");
			}
			return name;
		}

        public string GetUnityResourcePath(string name, System.Type t = null)
        {
			return InsertResourceTypeBeforeLastIfNeeded(name);
        }

        public string GetAssetBundleStreamingAssetsPath(string name, System.Type t = null)
        {
			name = InsertResourceTypeBeforeLastIfNeeded(name, t);

			return Utils.GetAssetBundlesPath(name);
        }

        public string GetFileStreamingAssetsPath(string name, string format, System.Type t = null)
        {
			name = InsertResourceTypeBeforeLastIfNeeded(name, t);

			string path = null;
			// Editors read from the folder given by Utils.EditorAssetsPath; other platforms read
			// from Application.streamingAssetsPath.
			switch (Application.platform)
			{
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.WindowsEditor:
				{
					string editorPath = Utils.EditorAssetsPath();
                    path = System.IO.Path.Combine(editorPath, name);
                }
				break;
				default:
				{
					path = Application.streamingAssetsPath;
                    path = System.IO.Path.Combine(path, name);
                }
				break;
			}

			if (path != null)
			{
				// An explicit format wins; a null format falls back to the platform default.
				path = Utils.ChangeExtension(path, format ?? DefaultTextureFileFormat);
			}

			return path;
	 	}

        public string GetAssetBundleServerUri(string name, string serverPrefix = null, System.Type t = null)
        {
			name = InsertResourceTypeBeforeLastIfNeeded(name, t);
            // Yields prefix/AssetBundles/name, using DefaultServerPrefix when no prefix is given.
            // Unlike the file URIs, no extension is added.
            string path = System.IO.Path.Combine(serverPrefix ?? DefaultServerPrefix, "AssetBundles");
            path = System.IO.Path.Combine(path, name);

            return path;
		}

		public string GetFileServerUri(string name, string format, string serverPrefix = null, System.Type t = null)
		{
			name = InsertResourceTypeBeforeLastIfNeeded(name, t);

			string path = serverPrefix ?? DefaultServerPrefix;
            path = System.IO.Path.Combine(path, name);
            path = Utils.ChangeExtension(path, format ?? DefaultTextureFileFormat);

			return path;
		}

		private string GetAssetBundleInPersistentDataPath(string name, System.Type t = null)
		{
			name = InsertResourceTypeBeforeLastIfNeeded(name, t);

            string path = System.IO.Path.Combine(Application.persistentDataPath, name);
            // Bundles in the persistent data folder always get the unity3d extension.
            path = Utils.ChangeExtension(path, "unity3d");

			return path;
		}

		private string GetFileInPersistentDataPath(string name, string format, System.Type t = null)
		{
			name = InsertResourceTypeBeforeLastIfNeeded(name, t);

            string path = System.IO.Path.Combine(Application.persistentDataPath, name);
            path = Utils.ChangeExtension(path, format ?? DefaultTextureFileFormat);

			return path;
		}


		/// <summary>
		/// Download and local paths resolve to the same persistent-data location, so a bundle saved
		/// by a download is the one the local lookup finds.
		/// </summary>
		public string GetAssetBundleDownloadPath(string name, System.Type t = null)
		{
			return GetAssetBundleInPersistentDataPath(name, t);
		}

		public string GetFileDownloadPath(string name, string format, System.Type t = null)
		{
			return GetFileInPersistentDataPath(name, format, t);
		}

		public string GetAssetBundleLocalPath(string name, System.Type t = null)
		{
			return GetAssetBundleInPersistentDataPath(name, t);
		}

		public string GetFileLocalPath(string name, string format, System.Type t = null)
		{
			return GetFileInPersistentDataPath(name, format, t);
		}
		
		/// <summary>
		/// Example: "Textures/Earth.png" with "Night" gives "Textures/Night/Earth", joined with the
		/// platform separator and without an extension.
		/// </summary>
		public string CombineMaterialTextureName(string name, string materialTextureName, System.Type t = null)
		{
			return InsertItemBeforeLast(name, materialTextureName);

		}

		private string InsertResourceTypeBeforeLastIfNeeded(string path, System.Type t = null)
		{
			if (t == typeof(Mesh))
			{
				return InsertItemBeforeLast(path, "Mesh");
			}
			if (t == typeof(GameObject))
			{
				return InsertItemBeforeLast(path, "Prefab");
			}

			return path;
		}

		/// <summary>
		/// Splits off the file name without its extension, appends the item to the directory, then
		/// re-adds the name. For example, "Planets/Earth.asset" with "Mesh" gives
		/// "Planets/Mesh/Earth". A name with no folder, such as "Earth", becomes "Mesh/Earth".
		/// </summary>
		private string InsertItemBeforeLast(string path, string itemToInsert)
		{

            string name = System.IO.Path.GetFileNameWithoutExtension(path);
            path = System.IO.Path.GetDirectoryName(path);
            path = System.IO.Path.Combine(path, itemToInsert);
            path = System.IO.Path.Combine(path, name);

            return path;
		}

        public string GetShaderTextureName(string materialTextureName)
        {
			return "_" + materialTextureName + "Tex";
        }

        /// <summary>
        /// Doubles with each LOD step, starting at 128: LOD 0 gives 128, and LOD 3 gives 1024.
        /// </summary>
        public int LODToDesiredSize(int lod)
        {
            return 1 << (7 + lod);
        }

    }
}
