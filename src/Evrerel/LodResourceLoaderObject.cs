/*
 * Drives a mesh renderer's mesh and material for a target LOD. LoadTargetLOD first cancels
 * outstanding loads. It then either requests the mesh and the material separately and joins them
 * once both outcome flags are set, or requests both as one combined load. Results already in the
 * per-object LOD caches are applied without a request. The completion methods refuse a result that
 * is below the target and lower than the LOD already shown, push the assets onto the MeshFilter
 * and MeshRenderer, and raise the per-resource events. FinishLoad then raises LoadingComplete only
 * when both loads succeeded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel
{
    public sealed class LodResourceLoaderObject : BaseResourceLoaderObject
    {
        public MeshFilter meshFilter;
        public MeshRenderer meshRenderer;
        public string[] shaders;
        public string meshPath;
        public ResourceSourceType meshType;

        public string texturesPath;
        public ResourceSourceType texturesType;

		/// <summary>
		/// When true, LoadTargetLOD issues separate mesh and material requests instead of the
		/// combined request.
		/// </summary>
		public bool meshAndMaterialAreNotSynced = false;
		
		/// <summary>
		/// Raised with targetLOD after a resource is applied, or with 0 when a cached LOD 0
		/// material is applied early.
		/// </summary>
		public Action<int> MeshLoaded;
        public Action<int> MaterialLoaded;
		
		/// <summary>
		/// Supplies per-texture load settings for a target LOD. When this is null, material
		/// requests carry no such params.
		/// </summary>
		public Func<int, Dictionary<string, LodMaterialTextureLoadParams>> materialTextureNameParams;

        private LodResource<Mesh> lodMesh;
        private LodResource<Material> lodMaterial;
        /// <summary>
        /// Per-object caches keyed by LOD, filled only while CacheZeroLodIsEnabled. Materials are
        /// cached only at LOD 0; meshes are cached under whatever LOD they arrive with.
        /// </summary>
        private Dictionary<int, LodResource<Mesh>> _meshLodCache = new Dictionary<int, LodResource<Mesh>>();
        private Dictionary<int, LodResource<Material>> _materialLodCache = new Dictionary<int, LodResource<Material>>();
		
		/// <summary>
		/// Records whether the current mesh reached the MeshFilter, so LoadMaterialCompletion knows
		/// to assign a mesh that arrived before any material.
		/// </summary>
		private bool _meshIsSet = false;

		/// <summary>
		/// Pending loads, cancelled and cleared at the start of the next LoadTargetLOD.
		/// </summary>
		public List<ICancelable> _loadWorks = new List<ICancelable>();

		protected override void LoadTargetLOD()
		{
			//Clear
			for (int i = 0; i < _loadWorks.Count; i++)
			{
                _loadWorks[i].Cancel();
			}
            _loadWorks.Clear();

			// When Lod has no value, requests go out without an LOD; the shader and texture params use targetLOD (0).
			int? lod = Lod.HasValue ? targetLOD : (int?)null; 

			if (meshAndMaterialAreNotSynced)
			{
				// With no material yet, a cached LOD 0 material is shown at once while the real
				// request runs.
				if (lodMaterial == null && _materialLodCache.ContainsKey(0))
				{
					lodMaterial = _materialLodCache[0];
					
					//Fast ready
					if (meshRenderer != null)
					{
						meshRenderer.material = lodMaterial.Asset;

						if (MaterialLoaded != null)
						{
							MaterialLoaded(0);
						}
					}
				}

				//mat
				bool? matIsOk = null;
				//mesh
				bool? meshIsOk = null;

				// Runs FinishLoad only after both outcomes are known. It is called from each
				// callback and once more after both requests are issued, so whichever finishes
				// last triggers it.
				Action finalHandler = delegate()
				{
					if (!meshIsOk.HasValue || !matIsOk.HasValue) return;

					FinishLoad(matIsOk.Value, meshIsOk.Value);
				};


                // A cache hit needs a concrete LOD, because the cache is keyed by LOD number.
                if (lod.HasValue && _meshLodCache.ContainsKey(lod.Value))
                {
                    meshIsOk = LoadMeshCompletion(_meshLodCache[lod.Value]);
                }
                else
                {
                    //mesh
                    var meshWork = LodResourceLoader.MainLoader.LoadMeshAsync(
                        meshPath,
                        lod,
                        delegate(LodResource<Mesh> meshRes)
                        {
                            meshIsOk = LoadMeshCompletion(meshRes);
                            finalHandler();
                        },
                        meshType,
                        null);

                    // A work that finished during the call is read directly. Otherwise it is kept
                    // so that a later LoadTargetLOD can cancel it.
                    if (meshWork.IsCompleted)
                    {
                        meshIsOk = LoadMeshCompletion(meshWork.LoadedResource);
                    }
                    else
                    {
                        _loadWorks.Add(meshWork);
                    }
                }

				//Material
				LodMaterialLoadParams matParams = null;
				if (materialTextureNameParams != null)
				{
					// The params callback receives targetLOD even when the request itself carries
					// no LOD.
					matParams = new LodMaterialLoadParams { MaterialTextureNameToParams = materialTextureNameParams(targetLOD) };
				}
				var materialWork = LodResourceLoader.MainLoader.EnqueueLoadMaterialAsync(
					ShaderByLOD(targetLOD),
					texturesPath,
					lod,
					delegate(LodResource<Material> matRes)
					{
						matIsOk = LoadMaterialCompletion(matRes);
						finalHandler();
					},
					texturesType,
					matParams);
				if (materialWork.IsCompleted)
				{
					matIsOk = LoadMaterialCompletion(materialWork.LoadedResource);
				}
				else
				{
					_loadWorks.Add(materialWork);
				}

				finalHandler();

			}
			else
			{
                // The synced path uses the cache only when both the mesh and the material for this
                // LOD are there.
                if (lod.HasValue && _meshLodCache.ContainsKey(lod.Value) && _materialLodCache.ContainsKey(lod.Value))
                {
                    LoadCompletion(_meshLodCache[lod.Value], _materialLodCache[lod.Value]);
                }
                else
                {
					LodMaterialLoadParams matParams = null;
					if (materialTextureNameParams != null)
					{
						matParams = new LodMaterialLoadParams { MaterialTextureNameToParams = materialTextureNameParams(targetLOD) };
					}

                    var meshMaterialWork = LodResourceLoader.MainLoader.EnqueueLoadMeshAndMaterialAsync(
                        ShaderByLOD(targetLOD),
                        texturesPath,
                        meshPath,
                        lod,
                        delegate(LodMeshAndMaterial meshAndMatRes)
                        {
                            // A null combined result passes null for both, so both completions
                            // report false and LoadingComplete is not raised.
                            LoadCompletion(meshAndMatRes == null ? null : meshAndMatRes.LodMesh, meshAndMatRes == null ? null : meshAndMatRes.LodMaterial);
                        },
                        meshType,
                        texturesType,
						null,
						matParams);

                    if (meshMaterialWork.IsCompleted)
                    {
						var meshAndMatRes =  meshMaterialWork.LoadedResource;
						LoadCompletion(meshAndMatRes == null ? null : meshAndMatRes.LodMesh, meshAndMatRes == null ? null : meshAndMatRes.LodMaterial);
                    }
                    else
                    {
                        _loadWorks.Add(meshMaterialWork);
                    }
                }
			}
		}

        /// <summary>
        /// Returns false only for a null mesh; a mesh that is skipped still counts as success.
        /// </summary>
        private bool LoadMeshCompletion(LodResource<Mesh> meshRes)
        {
            if (meshRes != null)
            {
                int targetLOD = this.targetLOD;

                bool canSetMesh = true;
                // Ignores a result that is below the target and lower than the LOD already shown.
                // Example with target 3 and current LOD 2: an incoming LOD 1 is skipped, while an
                // incoming LOD 3 is applied. An incoming LOD 1 is also applied when the current
                // LOD is 0.
                if (meshRes.Lod != null && targetLOD > meshRes.Lod.Value && lodMesh != null)
                {
                    if (lodMesh.Lod != null && meshRes.Lod != null && lodMesh.Lod.Value > meshRes.Lod.Value)
                    {
                        canSetMesh = false;
                    }
                }

                if (!canSetMesh)
                {
                    return true;
                }

                lodMesh = meshRes;

                if (CacheZeroLodIsEnabled)
                {
                    _meshLodCache[meshRes.Lod.Value] = meshRes;
                }

                // The mesh goes to the filter only once a material exists; otherwise
                // LoadMaterialCompletion assigns it later.
                if (lodMaterial != null && meshFilter != null)
                {
                    meshFilter.mesh = lodMesh.Asset;
                    _meshIsSet = true;
                }

                if (MeshLoaded != null)
                {
                    MeshLoaded(targetLOD);
                }

                return true;
            }

            return meshRes != null;
        }

        private bool LoadMaterialCompletion(LodResource<Material> matRes)
        {
            if (matRes != null)
            {
                // Only LOD 0 materials enter the cache; this is the entry the early path in
                // LoadTargetLOD reuses.
                if (CacheZeroLodIsEnabled && matRes.Lod == 0)
                {
                    _materialLodCache[0] = matRes;
                }

                int targetLOD = this.targetLOD;

                bool canSetMaterial = true;
                if (matRes.Lod != null && targetLOD > matRes.Lod.Value && lodMaterial != null)
                {
                    if (lodMaterial.Lod != null && matRes.Lod != null && lodMaterial.Lod.Value > matRes.Lod.Value)
                    {
                        canSetMaterial = false;
                    }
                }

				// A negative target LOD also leaves the current material untouched while still
				// reporting success.
				if (!canSetMaterial || targetLOD < 0)
                {
                    return true;
                }

                lodMaterial = matRes;

                if (meshRenderer != null)
                {
                    meshRenderer.material = lodMaterial.Asset;
                }

                // Assigns a mesh that was held back because no material existed when it arrived.
                if (meshFilter != null && !_meshIsSet && lodMesh != null)
                {
                    meshFilter.mesh = lodMesh.Asset;
                }

                if (MaterialLoaded != null)
                {
                    MaterialLoaded(targetLOD);
                }

                return true;
            }

            return matRes != null;
        }

        /// <summary>
        /// The material is applied first, so LoadMeshCompletion finds lodMaterial set and assigns
        /// the new mesh directly.
        /// </summary>
        private void LoadCompletion(LodResource<Mesh> meshRes, LodResource<Material> matRes)
        {
            bool matIsOk = LoadMaterialCompletion(matRes);
            bool meshIsOk = LoadMeshCompletion(meshRes);

            FinishLoad(matIsOk, meshIsOk);
        }

        /// <summary>
        /// IsLoading is cleared whether or not both loads succeeded.
        /// </summary>
        private void FinishLoad(bool matIsOk, bool meshIsOk)
        {
            if (LoadingComplete != null)
			{
				if (matIsOk && meshIsOk) // only a successful load of both calls load finished
				{
					LoadingComplete(targetLOD);
				}
			}
            IsLoading = false;
        }

		/// <summary>
		/// Detaches the assets and drops both references. Resetting _meshIsSet lets the next
		/// material completion assign a mesh again. meshRenderer and meshFilter are dereferenced
		/// here without checks, so both must be assigned.
		/// </summary>
		public override void UnloadResources()
		{
			this.meshRenderer.materials = new Material[0];
			this.lodMaterial = null;
			
			this.meshFilter.mesh = null;
			_meshIsSet= false;
			this.lodMesh = null;

			base.UnloadResources();
		}
		
		private string ShaderByLOD(int lod)
		{
			// Clamps the LOD into the array, then walks down to the nearest non-empty shader name.
			// Example with shaders {"A", "", "C"}: LOD 5 clamps to 2 and gives "C", while LOD 1
			// skips the empty entry and gives "A". If every entry is empty, shaders[0] is
			// returned.
			lod = Mathf.Clamp(lod, 0, shaders.Length - 1);
			while (lod >= 0)
			{
				if (shaders[lod] != null && shaders[lod] != string.Empty) return shaders[lod];
				lod--;
			}

			return shaders[0];
		}

		public override bool IsReady
		{
			get
			{
				// True once both a mesh and a material have been accepted.
				return lodMesh != null && lodMaterial != null;
			}
		}

        protected override void ClearLodCache()
        {
            // Also empties this object's own mesh and material LOD caches.
            base.ClearLodCache();

            _meshLodCache.Clear();
            _materialLodCache.Clear();
        }
    }
}
