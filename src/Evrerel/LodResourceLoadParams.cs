/*
 * Property bags that describe a load request. The base holds the resource name, an optional LOD
 * and an optional source type. Each subclass adds what its resource kind needs, such as a custom
 * full name, a texture format, a shader and a target material, or per-texture offset and scale.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel {
	public abstract class LodResourceLoadParams {
		protected LodResourceLoadParams(){}
		public string Name { get; set; }
		public int? Lod { get; set; }
		public ResourceSourceType? SourceType { get; set; }
	}

	public class LodSimpleResourceLoadParams : LodResourceLoadParams
	{
		public LodSimpleResourceLoadParams(){}
		public string CustomFullName { get; set; }
	}

	public class LodMeshLoadParams : LodSimpleResourceLoadParams
	{
		public LodMeshLoadParams(){}
	}

	public class LodTextureLoadParams : LodSimpleResourceLoadParams
	{
		public LodTextureLoadParams(){}
		public string TextureFormat { get; set; }
	}

	public class LodMaterialLoadParams : LodResourceLoadParams
	{
		public LodMaterialLoadParams(){}
		public string ShaderName{get;set;}
		public Material MaterialToFill{get;set;}
		public string TextureFormat { get; set; }

		/// <summary>
		/// Per-texture settings keyed by material texture name. The loader object fills this from
		/// its callback for the target LOD.
		/// </summary>
		public Dictionary<string, LodMaterialTextureLoadParams> MaterialTextureNameToParams{get;set;}
		public IList<string> MaterialTextureNames{get;set;}
	}

	public class LodGameObjectLoadParams : LodSimpleResourceLoadParams
	{
        public LodGameObjectLoadParams() { }
	}


	public class LodMaterialTextureLoadParams : LodTextureLoadParams
	{
		public LodMaterialTextureLoadParams(){}
		public Vector2? TextureOffset{get;set;}
		public Vector2? TextureScale{get;set;}
	}
}
