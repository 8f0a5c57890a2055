/*
 * Plain pairings: a mesh with its material, and LOD-tracked mesh and material resources. Their
 * properties are set only by the constructors.
 */
using UnityEngine;

namespace Evrerel {
	public class MeshAndMaterial {
		public MeshAndMaterial(Mesh mesh, Material material) {
			Mesh = mesh;
			Material = material;
		}
		
		public Mesh Mesh { get; private set; }
		
		public Material Material { get; private set; }
	}
	
	public class LodMeshAndMaterial {
		public LodMeshAndMaterial(LodResource<Mesh> mesh, LodResource<Material> material) {
			LodMesh = mesh;
			LodMaterial = material;
		}
		
		public LodResource<Mesh> LodMesh { get; private set; }
		
		public LodResource<Material> LodMaterial { get; private set; }
	}
}
