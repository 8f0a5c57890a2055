/*
 * Loads meshes, textures, materials, game objects and mesh-plus-material pairs by name and level
 * of detail. Each load returns a work that is either already completed or completes later. Simple
 * assets go through a cache check, then a walk down fallback levels, then a walk over source
 * kinds, and finally one leaf loader per source. Results are wrapped in reference-counted handles
 * shared through LodResourceCache, and disposal defers unloading through Dispatcher.Add. Callbacks
 * fire only when completion happens after the call returned; otherwise callers read LoadedResource
 * from the completed work. Enqueue variants can defer loads through a per-loader queue.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

namespace Evrerel
{
  public class LodResourceLoader
  {
    /// <summary>
    /// Wraps one Unity asset and remembers its source, so disposal releases it through the matching
    /// loader. Resources-loaded assets go through UnityResourcesLoader and the three asset-bundle
    /// kinds through AssetBundleLoader. File-based sources match neither branch, so only the base
    /// disposal runs here.
    /// </summary>
    private class LodSimpleResource<T> : LodResource<T> where T : UnityEngine.Object
    {
      /// <summary>
      /// Each level of the hierarchy keeps its own flag, so a subclass and this base each skip
      /// their own work on a repeated Dispose independently.
      /// </summary>
      private bool isDisposed = false;
      protected ResourceSourceType sourceType;

      public LodSimpleResource(T asset, string name, int? lod, ResourceSourceType sourceTypeArg) : base(asset, name, lod)
      {
        sourceType = sourceTypeArg;
      }

      protected override void Dispose(bool disposing)
      {
        if (isDisposed)
        {
          return;
        }

        // Copied into a local so the deferred lambda captures the asset itself instead of reading
        // the Asset property whenever it eventually runs.
        T asset = Asset;

        if (sourceType == ResourceSourceType.UnityResource)
        {
          Dispatcher.Add(() => {UnityResourcesLoader.Unload(asset);});
        }
        else if (sourceType == ResourceSourceType.StreamingAssetsAssetBundle 
          || sourceType == ResourceSourceType.LocalAssetBundle 
          || sourceType == ResourceSourceType.DownloadableAssetBundle)
        {
          Dispatcher.Add(() => {AssetBundleLoader.UnloadAsset(asset);});
        }

        base.Dispose(disposing);
        isDisposed = true;
      }
    }

    private class LodMesh : LodSimpleResource<Mesh>
    {
      public LodMesh(Mesh mesh, string name, int? lod, ResourceSourceType sourceTypeArg) : 
        base(mesh, name, lod, sourceTypeArg) {}
    }

    /// <summary>
    /// Textures read from files are also registered with TextureManager under a path key and a
    /// desired size. The six-argument constructor adds a reference, and disposal removes it through
    /// Dispatcher.Add before the base unload runs. Textures made with the short constructor have no
    /// key and skip both steps.
    /// </summary>
    private class LodTexture : LodSimpleResource<Texture>
    {
      private bool isDisposed = false;
      private string nameForTextureManager;
      private int desiredSize;

      public LodTexture(Texture texture, string name, int? lod, ResourceSourceType sourceTypeArg) : 
        base(texture, name, lod, sourceTypeArg) {}

      public LodTexture(Texture texture, string name, int? lod, ResourceSourceType sourceTypeArg, string nameForTextureManagerArg, int desiredSizeArg) : 
        base(texture, name, lod, sourceTypeArg)
      {
        nameForTextureManager = nameForTextureManagerArg;
        desiredSize = desiredSizeArg;
        TextureManager.Instance.AddRef(nameForTextureManagerArg, desiredSizeArg, texture);
      }

      protected override void Dispose(bool disposing)
      {
        if (isDisposed)
        {
          return;
        }

        // Only the six-argument constructor sets this, and the removal passes the same key and
        // size that AddRef received, so each add is paired with one removal.
        if (nameForTextureManager != null)
        {
          Dispatcher.Add(() => {TextureManager.Instance.RemoveRef(nameForTextureManager, desiredSize);});
        }

        base.Dispose(disposing);
        isDisposed = true;
      }
    }

    private class LodGameObject : LodSimpleResource<GameObject>
    {
      public LodGameObject(GameObject go, string name, int? lod, ResourceSourceType sourceTypeArg) : 
        base(go, name, lod, sourceTypeArg) {}
    }

    /// <summary>
    /// Owns child resources, such as a material's textures, and disposes every non-null child when
    /// disposed with disposing set. Null children are allowed because a missing texture is recorded
    /// as null.
    /// </summary>
    private class LodComplexResource<T> : LodResource<T> where T : class
    {
      private bool isDisposed = false;
      private IEnumerable<IDisposable> children;

      public LodComplexResource(T asset, string name, int? lod, IEnumerable<IDisposable> childrenArg) : 
        base(asset, name, lod)
      {
        children = childrenArg;
      }

      protected override void Dispose(bool disposing)
      {
        if (isDisposed)
        {
          return;
        }

        if (disposing && children != null)
        {
          foreach (IDisposable child in children)
          {
            if (child != null)
            {
              child.Dispose();
            }
          }
        }

        base.Dispose(disposing);
        isDisposed = true;
      }
    }

    /// <summary>
    /// Destroys the material on disposal unless it was a caller-supplied material that was only
    /// filled; in that case only the child textures are released.
    /// </summary>
    private class LodMaterial : LodComplexResource<Material>
    {
      private bool isDisposed = false;
      private bool _doNotDestroyMaterial = false;

      public LodMaterial(Material material, string name, int? lod, 
        IEnumerable<IDisposable> childrenArg, bool doNotDestroyMaterial = false) : 
          base(material, name, lod, childrenArg) 
      {
        _doNotDestroyMaterial = doNotDestroyMaterial;
      }

      protected override void Dispose(bool disposing)
      {
        if (isDisposed)
        {
          return;
        }

        Material material = Asset;

        if (!_doNotDestroyMaterial)
        {
          Dispatcher.Add(() => {UnityEngine.Object.Destroy(material);});
        }

        base.Dispose(disposing);
        isDisposed = true;
      }
    }

    /// <summary>
    /// A handle that shares a cached resource. Construction increments the original's count in
    /// LodResourceCache. Disposal decrements it later through Dispatcher.Add and disposes the
    /// original once the cache no longer reports that name and LOD. The two-argument constructor
    /// lets the handle report a LOD different from the original's, which is used when a fallback
    /// level stands in for the requested one.
    /// </summary>
    private class RefCountedLodResource<T> : LodResource<T> where T : class
    {
      private bool isDisposed = false;

      public RefCountedLodResource(LodResource<T> original) : this(original, original.Lod) {}

      public RefCountedLodResource(LodResource<T> original, int? customLod) : 
        base(original.Asset, original.Name, customLod)
      {
        this.Original = original;
        LodResourceCache.IncrementRefCount(original);
      }

      /// <summary>
      /// Cleared inside the deferred disposal action once the original itself has been disposed.
      /// </summary>
      public LodResource<T> Original {get; private set;}

      protected override void Dispose(bool disposing)
      {
        if (isDisposed)
        {
          return;
        }

        // Captured before deferral so the queued action works on this original, even though the
        // action later sets the property to null.
        var original = Original;

        Dispatcher.Add(()=>{
          LodResourceCache.DecrementRefCount(original);

          if (!LodResourceCache.HasResource<T>(original.Name, original.Lod))
          {
            original.Dispose();
            Original = null;
          }
        });

        base.Dispose(disposing);
        isDisposed = true;
      }
    }

    /// <summary>
    /// Adapts an Action to ICancelable so cleanup code can be attached to a work as a dependency.
    /// The action runs only on the first Cancel and is then released, so later cancels do nothing.
    /// </summary>
    private class CallActionCancelable : ICancelable
    {
      public CallActionCancelable(Action action)
      {
        _action = action;
      }

      public void Cancel()
      {
        if (IsCanceled) {return;}

        IsCanceled = true;
        _action();
        _action = null;
      }

      public bool IsCanceled {get; private set;}

      private Action _action;
    } // class CallActionCancelable

    /// <summary>
    /// Internal view of a load work. Loaders set the result, mark completion, and attach nested
    /// works or cleanup actions as cancelable dependencies.
    /// </summary>
    internal interface ILoadWorkInternal : ICancelable
    {
      void SetLoadedResource(object lodResource);
      bool IsCompleted {get;}
      void MarkCompleted();

      void AddDependency(ICancelable cancelable);
    }

    public LodResourceLoader()
    {
      Helper = new LodResourceLoaderHelper();
    }

    /// <summary>
    /// Shared instance created by the static field initializer. Other instances are independent,
    /// and each has its own load queue.
    /// </summary>
    public static LodResourceLoader MainLoader
    {
      get {return mainLoader;}
    }

    /// <summary>
    /// Supplies the naming, path, default source and LOD settings used by every load; a replacement
    /// applies only to loads started after it is set.
    /// </summary>
    public LodResourceLoaderHelper Helper {get; set;}

    /// <summary>
    /// Fills the arguments into the params, then runs the cache, LOD and source lookups. A cache
    /// hit or a synchronous load returns a completed work and skips the callback; otherwise the
    /// callback receives the mesh or null later.
    /// </summary>
    public LodResourceLoadWork<LodResource<Mesh>> LoadMeshAsync(string name, int? lod, 
      Action<LodResource<Mesh>> callback, ResourceSourceType? sourceType = null,
      LodMeshLoadParams otherParams = null)
    {
      otherParams = TuneLoadMeshParamsInternal(
        name, lod, sourceType, otherParams);

      return LoadSimpleResourceAsync(otherParams, callback) 
        as LodResourceLoadWork<LodResource<Mesh>>;
    }

    public LodResourceLoadWork<LodResource<Texture>> LoadTextureAsync(string name, int? lod, 
      Action<LodResource<Texture>> callback, ResourceSourceType? sourceType = null,
      LodTextureLoadParams otherParams = null)
    {
      otherParams = TuneLoadTextureParamsInternal(
        name, lod, sourceType, otherParams);

      return LoadSimpleResourceAsync(otherParams, callback) 
        as LodResourceLoadWork<LodResource<Texture>>;
    }

    /// <summary>
    /// Builds a new material from the named shader and fills its texture slots. If the shader is
    /// not found, the returned work is already completed with no resource. The wrapper lambda
    /// adapts the public callback to the internal LodMaterial type.
    /// </summary>
    public LodResourceLoadWork<LodResource<Material>> LoadMaterialAsync(string shaderName, 
      string name, int? lod, Action<LodResource<Material>> callback, 
      ResourceSourceType? sourceType = null, LodMaterialLoadParams otherParams = null)
    {
      Action<LodMaterial> tmpCallback =
        (resource) =>
        {
          if (callback != null)
          {
            callback(resource);
          }
        };

      otherParams = TuneLoadMaterialParamsInternal(
        name, lod, sourceType, shaderName, null, otherParams);

      return LoadMaterialAsync(otherParams, 
        tmpCallback) 
        as LodResourceLoadWork<LodResource<Material>>;
    }

    /// <summary>
    /// Works like the shader overload but fills the given material. The resulting resource will not
    /// destroy that material when disposed.
    /// </summary>
    public LodResourceLoadWork<LodResource<Material>> LoadMaterialAsync(
      Material materialToFill, string name, int? lod, 
      Action<LodResource<Material>> callback, ResourceSourceType? sourceType = null,
      LodMaterialLoadParams otherParams = null)
    {
      Action<LodMaterial> tmpCallback =
        (resource) =>
        {
          if (callback != null)
          {
            callback(resource);
          }
        };

      otherParams = TuneLoadMaterialParamsInternal(
        name, lod, sourceType, null, materialToFill, otherParams);

      return LoadMaterialAsync(otherParams, 
        tmpCallback) 
        as LodResourceLoadWork<LodResource<Material>>;
    }

    /// <summary>
    /// The mesh name falls back to the material name when optionalMeshName is null. Both halves use
    /// the same LOD, and the pair is delivered as null unless both the mesh and the material load.
    /// </summary>
    public LodResourceLoadWork<LodMeshAndMaterial> LoadMeshAndMaterialAsync(
      string shaderName, string name, string optionalMeshName, int? lod, 
      Action<LodMeshAndMaterial> callback, 
      ResourceSourceType? meshSourceType = null, ResourceSourceType? materialTextureSourceType = null,
      LodMeshLoadParams otherMeshParams = null, LodMaterialLoadParams otherMaterialParams = null)
    {
      otherMeshParams = TuneLoadParamsInternal(
        optionalMeshName ?? name, lod, meshSourceType, otherMeshParams);

      otherMaterialParams = TuneLoadParamsInternal(
        name, lod, materialTextureSourceType, otherMaterialParams);

      // The generic tuning leaves ShaderName alone, so it is filled here; a ShaderName already set
      // on the params wins over the argument.
      if (otherMaterialParams.ShaderName == null)
      {
        otherMaterialParams.ShaderName = shaderName;
      }

      return LoadMeshAndMaterialAsync(otherMeshParams, 
        otherMaterialParams, 
        callback) as LodResourceLoadWork<LodMeshAndMaterial>;
    }

    public LodResourceLoadWork<LodResource<GameObject>> LoadGameObjectAsync(string name, int? lod, 
      Action<LodResource<GameObject>> callback, ResourceSourceType? sourceType = null,
      LodGameObjectLoadParams otherParams = null)
    {
      otherParams = TuneLoadGameObjectParamsInternal(
        name, lod, sourceType, otherParams);

      return LoadSimpleResourceAsync(otherParams, callback) 
        as LodResourceLoadWork<LodResource<GameObject>>;
    }

    // Enqueued loading methods:

    public LodResourceLoadWork<LodResource<Mesh>> EnqueueLoadMeshAsync(
      string name, int? lod, Action<LodResource<Mesh>> callback, 
      ResourceSourceType? sourceType = null, LodMeshLoadParams otherParams = null)
    {
      // The params are tuned once, and the queued lambda captures the same object. The cache
      // lookup done now and the load run later therefore use the same name, LOD and source.
      // LoadSimpleResourceAsync repeats the cache check when the queued item runs.
      otherParams = TuneLoadMeshParamsInternal(
        name, lod, sourceType, otherParams);

      return EnqueueLoadSimpleResource(otherParams, 
        (callbackArg) => {
          return LoadSimpleResourceAsync(otherParams, callbackArg);
        }, callback) as LodResourceLoadWork<LodResource<Mesh>>;
    }

    public LodResourceLoadWork<LodResource<Texture>> EnqueueLoadTextureAsync(
      string name, int? lod, Action<LodResource<Texture>> callback, 
      ResourceSourceType? sourceType = null, LodTextureLoadParams otherParams = null)
    {
      otherParams = TuneLoadTextureParamsInternal(
        name, lod, sourceType, otherParams);

      return EnqueueLoadSimpleResource(otherParams, 
        (callbackArg) => {
          return LoadSimpleResourceAsync(otherParams, callbackArg);
        }, callback) as LodResourceLoadWork<LodResource<Texture>>;
    }

    public LodResourceLoadWork<LodResource<Material>> EnqueueLoadMaterialAsync(
      string shaderName, string name, int? lod, Action<LodResource<Material>> callback, 
      ResourceSourceType? sourceType = null, LodMaterialLoadParams otherParams = null)
    {
      otherParams = TuneLoadMaterialParamsInternal(
        name, lod, sourceType, shaderName, null, otherParams);

      // The queued lambda calls the public overload again, which tunes the already-tuned params a
      // second time. Tuning only fills fields that are still null, so the params stay unchanged.
      return EnqueueLoadMaterial(otherParams, 
        (callbackArg) => {
          return LoadMaterialAsync(shaderName, name, 
            lod, callbackArg, sourceType, otherParams);
        }, callback) as LodResourceLoadWork<LodResource<Material>>;
    }

    public LodResourceLoadWork<LodResource<Material>> EnqueueLoadMaterialAsync(
      Material materialToFill, string name, int? lod, Action<LodResource<Material>> callback, 
      ResourceSourceType? sourceType = null, LodMaterialLoadParams otherParams = null)
    {
      otherParams = TuneLoadMaterialParamsInternal(
        name, lod, sourceType, null, materialToFill, otherParams);

      return EnqueueLoadMaterial(otherParams, 
        (callbackArg) => {
          return LoadMaterialAsync(materialToFill, name, 
            lod, callbackArg, sourceType, otherParams);
        }, callback) as LodResourceLoadWork<LodResource<Material>>;
    }

    public LodResourceLoadWork<LodMeshAndMaterial> EnqueueLoadMeshAndMaterialAsync(
      string shaderName, string name, string optionalMeshName, int? lod, 
      Action<LodMeshAndMaterial> callback, 
      ResourceSourceType? meshSourceType = null, ResourceSourceType? materialTextureSourceType = null,
      LodMeshLoadParams otherMeshParams = null, LodMaterialLoadParams otherMaterialParams = null)
    {
      // No cache check or texture probe happens first, so every call of this method takes a place
      // in the queue.
      return EnqueueLoadMeshAndMaterial(
        (callbackArg) => {
          return LoadMeshAndMaterialAsync(shaderName, name, optionalMeshName, 
            lod, callbackArg, meshSourceType, materialTextureSourceType, 
            otherMeshParams, otherMaterialParams);
        }, callback) as LodResourceLoadWork<LodMeshAndMaterial>;
    }

    public LodResourceLoadWork<LodResource<GameObject>> EnqueueLoadGameObjectAsync(
      string name, int? lod, Action<LodResource<GameObject>> callback, 
      ResourceSourceType? sourceType = null, LodGameObjectLoadParams otherParams = null)
    {
      otherParams = TuneLoadGameObjectParamsInternal(
        name, lod, sourceType, otherParams);

      return EnqueueLoadSimpleResource(otherParams, 
        (callbackArg) => {
          return LoadSimpleResourceAsync(otherParams, callbackArg);
        }, callback) as LodResourceLoadWork<LodResource<GameObject>>;
    }

    public void ClearLoadQueue()
    {
      loadQueue.Clear();
    }

    public bool IsProcessingEnqueuedLoads()
    {
      return loadQueue.IsProcessing();
    }

    private static LodMeshLoadParams TuneLoadMeshParamsInternal(string name, 
      int? lod, ResourceSourceType? sourceType, LodMeshLoadParams loadParams)
    {
      return TuneLoadParamsInternal(name, lod, sourceType, loadParams);
    }

    private static LodTextureLoadParams TuneLoadTextureParamsInternal(string name, 
      int? lod, ResourceSourceType? sourceType, LodTextureLoadParams loadParams)
    {
      return TuneLoadParamsInternal(name, lod, sourceType, loadParams);
    }

    private static LodGameObjectLoadParams TuneLoadGameObjectParamsInternal(string name, 
      int? lod, ResourceSourceType? sourceType, LodGameObjectLoadParams loadParams)
    {
      return TuneLoadParamsInternal(name, lod, sourceType, loadParams);
    }

    private static LodMaterialLoadParams TuneLoadMaterialParamsInternal(
      string name, int? lod, ResourceSourceType? sourceType, 
      string shaderName, Material materialToFill, LodMaterialLoadParams loadParams)
    {
      loadParams = TuneLoadParamsInternal(name, lod, sourceType, loadParams);

      if (loadParams.ShaderName == null)
      {
        loadParams.ShaderName = shaderName;
      }

      if (loadParams.MaterialToFill == null)
      {
        loadParams.MaterialToFill = materialToFill;
      }

      return loadParams;
    }

    /// <summary>
    /// Merges the positional arguments into an optional params object. A null object is replaced by
    /// a new one, and any field already set wins over its argument. Example: params with Lod 3 and
    /// no Name, called with name "rock" and lod 1, end with Name "rock" and Lod 3. The object is
    /// modified in place and returned.
    /// </summary>
    private static T TuneLoadParamsInternal<T>(
      string name, int? lod, ResourceSourceType? sourceType, T loadParams) 
        where T : LodResourceLoadParams, new()
    {
      if (loadParams == null)
      {
        loadParams = new T();
      }

      if (loadParams.Name == null)
      {
        loadParams.Name = name;
      }

      if (!loadParams.Lod.HasValue)
      {
        loadParams.Lod = lod;
      }

      if (!loadParams.SourceType.HasValue)
      {
        loadParams.SourceType = sourceType;
      }

      return loadParams;
    }

    /// <summary>
    /// Creates or reuses the material and keeps only the texture suffixes whose shader property the
    /// material has. It then loads those textures one at a time at the material's LOD. Each result
    /// is stored in childResources and applied to the material. After the last texture, the work
    /// completes with a LodMaterial that owns the children. A cancel sends the chain past its end,
    /// which destroys a material created here and disposes the textures already loaded.
    /// </summary>
    private ILoadWorkInternal LoadMaterialAsync(LodMaterialLoadParams loadParams,
      Action<LodMaterial> callback)
    {
      var work = CreateLoadWork<Material>();

      string shaderName = loadParams.ShaderName;
      string name = loadParams.Name;
      int? lod = loadParams.Lod;
      ResourceSourceType? sourceType = loadParams.SourceType;
      Material material = loadParams.MaterialToFill;

      // A material to fill skips the shader lookup, so ShaderName is ignored in that case.
      if (material == null)
      {
        Shader shader = shaderName == null ? null : Shader.Find(shaderName);

        if (shader == null)
        {
          work.MarkCompleted();
          return work;
        }
        else
        {
          material = new Material(shader);
        }
      }

      Dictionary<string, IDisposable> childResources = 
        new Dictionary<string, IDisposable>();
      var texToLoad = new List<string>();
      // A per-call suffix list replaces the helper's default list entirely.
      var texNames = loadParams.MaterialTextureNames ?? Helper.MaterialTextureNames;

      for (int i = 0; i < texNames.Count; i++)
      {
        string texSuffix = texNames[i];
        string shaderTexName = Helper.GetShaderTextureName(texSuffix);

        if (!material.HasProperty(shaderTexName))
        {
          continue;
        }
        else
        {
          texToLoad.Add(texSuffix);
        }
      }

      // Stays false while this method runs. A completion reached synchronously is reported only
      // through the returned work; callers in this file read LoadedResource from a completed work
      // and invoke their own handler.
      bool asyncCallback = false;
      // Index of the texture currently awaited. A texture callback advances the chain only when
      // its index matches, so textures are requested strictly in order and a repeated callback for
      // an earlier index cannot start a second chain.
      int checkIndex = 0;
      Action<int> loadNextTex = null;

      loadNextTex = (i) =>
      {
        // Running past the last texture, or any step after a cancel, ends the chain here.
        if (i >= texToLoad.Count || work.IsCanceled)
        {
          if (work.IsCanceled)
          {
            if (material != null)
            {
              // A caller-supplied material is never destroyed; it is only dropped from this
              // closure.
              if (material != loadParams.MaterialToFill)
              {
                UnityEngine.Object.Destroy(material);
              }
              // A null material marks the load as abandoned, so later texture callbacks dispose
              // whatever they receive.
              material = null;

              foreach (var child in childResources)
              {
                if (child.Value != null) {child.Value.Dispose();}
              }
            }
          }

          // Completes only once; a second pass through the end branch finds IsCompleted already
          // set and does nothing.
          if (!work.IsCanceled && !work.IsCompleted)
          {
            // Example: a request that fills material M sets doNotDestroyMaterial to true, so
            // disposing the result leaves M alive but still releases its textures.
            var lodMaterial = new LodMaterial(material, loadParams.Name, lod, 
              childResources.Values, doNotDestroyMaterial:
                (material == loadParams.MaterialToFill));

            work.SetLoadedResource(lodMaterial);
            work.MarkCompleted();

            if (callback != null && asyncCallback)
            {
              callback(lodMaterial);
            }
          }

          return;
        }

        // The texture name is derived from the material name and the suffix. Per-texture params
        // can still override it, because a Name already set on those params wins during texture
        // tuning.
        string texName = Helper.CombineMaterialTextureName(name, texToLoad[i], typeof(Texture));
        string shaderTexName = Helper.GetShaderTextureName(texToLoad[i]);
        LodMaterialTextureLoadParams texOtherParams = null;
        if (loadParams.MaterialTextureNameToParams != null)
        {
          loadParams.MaterialTextureNameToParams.TryGetValue(texToLoad[i], out texOtherParams);
        }

        Action<LodResource<Texture>> tmpCallback =
          (resource) =>
          {
            if (material == null)
            {
              if (resource != null) {resource.Dispose();}
              resource = null;
              return;
            }

            if (resource == null)
            {
              // A missing texture is stored in the child resources as well.
              childResources[texName] = resource;
            }
            else if (!childResources.ContainsKey(texName))
            {
              // When two suffixes map to the same texture name, the first result is the one stored
              // and applied to the material.
              childResources[texName] = resource;
              SetTextureForMaterialInternal(resource.Asset, shaderTexName, material, texOtherParams);
            }

            // Only the callback for the texture currently awaited moves to the next index. This
            // holds both for the direct call below and for a load that finishes later.
            if (checkIndex == i)
            {
              checkIndex++;
              loadNextTex(checkIndex);
            }
          };

        // The texture goes through the full cached texture path with the material's LOD and source
        // type, unless the per-texture params set their own.
        var nestedWork = LoadTextureAsync(texName, lod, tmpCallback, sourceType, texOtherParams);

        // A synchronous result goes straight to the callback, so the chain continues recursively
        // within this call; a pending load becomes a dependency of the material work instead.
        if (nestedWork.IsCompleted)
        {
          tmpCallback(nestedWork.LoadedResource);
        }
        else
        {
          work.AddDependency(nestedWork);
        }
      };

      // No texture callback comes after a cancel, so the cancel itself runs the cleanup above.
      work.AddDependency(new CallActionCancelable(() => {loadNextTex(texToLoad.Count);}));
      // Starts the chain at index zero. With no matching texture properties, the work completes at
      // once with an empty child set.
      loadNextTex(checkIndex);

      asyncCallback = true;
      return work;
    } // LoadMaterialAsync

    /// <summary>
    /// Sets the texture, then its offset and scale. Per-texture params override the helper defaults
    /// one value at a time, and a value that is still null leaves the material's current offset or
    /// scale untouched.
    /// </summary>
    private void SetTextureForMaterialInternal(Texture texture, string shaderTexName, 
      Material material, LodMaterialTextureLoadParams texParams)
    {
      material.SetTexture(shaderTexName, texture);

      Vector2? texOffset = Helper.DefaultMaterialTextureOffset;
      Vector2? texScale = Helper.DefaultMaterialTextureScale;

      if (texParams != null)
      {
        if (texParams.TextureOffset.HasValue)
        {
          texOffset = texParams.TextureOffset;
        }
        if (texParams.TextureScale.HasValue)
        {
          texScale = texParams.TextureScale;
        }
      }

      if (texOffset.HasValue)
      {
        material.SetTextureOffset(shaderTexName, texOffset.Value);
      }
      if (texScale.HasValue)
      {
        material.SetTextureScale(shaderTexName, texScale.Value);
      }
    }

    /// <summary>
    /// Starts the mesh and material loads side by side and joins them. Each half records its result
    /// and a done flag, and whichever half finishes second runs finalCallback. A partial success
    /// disposes the half that loaded and completes with null. Example: if the shader is missing,
    /// the material work completes with null, so the mesh is disposed and the pair is null.
    /// </summary>
    private ILoadWorkInternal LoadMeshAndMaterialAsync(LodMeshLoadParams meshParams, 
      LodMaterialLoadParams materialParams, Action<LodMeshAndMaterial> callback)
    {
      var work = CreateLoadWork<MeshAndMaterial>();

      LodResource<Mesh> meshResource = null;
      LodResource<Material> materialResource = null;
      bool meshIsDone = false;
      bool materialIsDone = false;

      bool asyncCallback = false;

      Action finalCallback = () =>
      {
        bool success = (meshResource != null && materialResource != null);

        if (!success)
        {
          if (meshResource != null)
          {
            meshResource.Dispose();
            meshResource = null;
          }

          if (materialResource != null)
          {
            materialResource.Dispose();
            materialResource = null;
          }
        }

        // Guards against completing the pair work twice.
        if (!work.IsCompleted)
        {
          var lodMeshAndMaterial = !success ? null : 
            new LodMeshAndMaterial(meshResource, materialResource);

          work.SetLoadedResource(lodMeshAndMaterial);
          work.MarkCompleted();

          if (callback != null && asyncCallback)
          {
            callback(lodMeshAndMaterial);
          }
        }
      };

      Action<LodResource<Mesh>> meshCallback = (meshRes) =>
      {
        meshIsDone = true;
        meshResource = meshRes;

        // A canceled work skips the join; the cancel action registered below releases whichever
        // half has already arrived.
        if (materialIsDone && !work.IsCanceled)
        {
          finalCallback();
        }
      };

      Action<LodResource<Material>> materialCallback = (matRes) =>
      {
        materialIsDone = true;
        materialResource = matRes;

        if (meshIsDone && !work.IsCanceled)
        {
          finalCallback();
        }
      };

      // A cancel releases a part that has already arrived.
      work.AddDependency(new CallActionCancelable(() => {
        if (meshResource != null) {meshResource.Dispose();}
        if (materialResource != null) {materialResource.Dispose();}
      }));

      // Using the public overloads sends the mesh through the cache, LOD and source lookups and
      // the material through its shader and texture pipeline. The params already carry the values
      // passed alongside them.
      var meshWork = LoadMeshAsync(
        meshParams.Name, 
        meshParams.Lod, 
        meshCallback, 
        meshParams.SourceType,
        meshParams);

      var materialWork = LoadMaterialAsync(
        materialParams.ShaderName, 
        materialParams.Name, 
        materialParams.Lod,
        materialCallback, 
        materialParams.SourceType,
        materialParams);

      // Checked only after both loads have started. Synchronous results are delivered here, mesh
      // first, so the join can finish inside this method; asyncCallback is then still false and
      // the caller reads the pair from the work.
      if (meshWork.IsCompleted)
      {
        meshCallback(meshWork.LoadedResource);
      }
      else
      {
        work.AddDependency(meshWork);
      }

      if (materialWork.IsCompleted)
      {
        materialCallback(materialWork.LoadedResource);
      }
      else
      {
        work.AddDependency(materialWork);
      }

      asyncCallback = true;
      return work;
    }

    /// <summary>
    /// Sends one load attempt to the leaf loader for the params' source type. Unity resources and
    /// the three asset-bundle kinds serve any asset type, while the three plain-file kinds serve
    /// only textures. Any other combination, including a null source type, returns a work that is
    /// already completed with no resource.
    /// </summary>
    private ILoadWorkInternal LoadSimpleResourceAsyncSwitch<T>(
      LodSimpleResourceLoadParams loadParams, Action<LodSimpleResource<T>> callback) where T : UnityEngine.Object
    {
      ResourceSourceType? sourceType = loadParams.SourceType;

      if (sourceType.HasValue)
      {
        switch (sourceType.Value)
        {
        case ResourceSourceType.UnityResource:
          {
            return LoadAssetAsUnityResourceAsync(loadParams, callback);
          }
        case ResourceSourceType.StreamingAssetsAssetBundle:
          {
            return LoadAssetAsStreamingAssetsAssetBundleAsync(loadParams, callback);
          }
        case ResourceSourceType.DownloadableAssetBundle:
          {
            return LoadAssetAsDownlodableAssetBundleAsync(loadParams, callback);
          }
        case ResourceSourceType.LocalAssetBundle:
          {
            return LoadAssetAsLocalAssetBundleAsync(loadParams, callback);
          }
        } // switch (sourceType)
      } // if (sourceType.HasValue)

      if (typeof(T) == typeof(Texture))
      {
        // The file loaders produce LodTexture. This adapter passes it back as
        // LodSimpleResource<T>, which matches because T is Texture in this branch.
        Action<LodTexture> tmpCallback =
          (texRes) =>
          {
            if (callback != null)
            {
              callback(texRes as LodSimpleResource<T>);
            }
          };

        if (sourceType.HasValue)
        {
          switch (sourceType.Value)
          {
          case ResourceSourceType.StreamingAssetsFile:
            {
              return LoadTextureAsStreamingAssetsFileAsync(loadParams as LodTextureLoadParams, tmpCallback);
            }
          case ResourceSourceType.DownloadableFile:
            {
              return LoadTextureAsDownloadableFileAsync(loadParams as LodTextureLoadParams, tmpCallback);
            }
          case ResourceSourceType.LocalFile:
            {
              return LoadTextureAsLocalFileAsync(loadParams as LodTextureLoadParams, tmpCallback);
            }
          } // switch (sourceType.Value)
        } // if (sourceType.HasValue)
      }

      var work = CreateLoadWork<T>();
      work.MarkCompleted();
      
      return work;
    }

    /// <summary>
    /// Decides where to load from. A source type in the params, or else the helper default for
    /// meshes and textures, is used alone with no fallback. Without either, the helper's priority
    /// list is walked in order until a source yields a resource, waiting on each pending attempt
    /// before trying the next. A null list, as for game objects, completes at once with nothing.
    /// </summary>
    private ILoadWorkInternal LoadSimpleResourceAsyncSourceLookup<T>(
      LodSimpleResourceLoadParams loadParams, Action<LodSimpleResource<T>> callback) where T : UnityEngine.Object
    {
      ILoadWorkInternal work;

      ResourceSourceType? sourceType = loadParams.SourceType;

      // If the SourceType is specified, we use it, no fallback to other source types.
      if (!sourceType.HasValue)
      {
        sourceType = GetDefaultSourceType<T>();
      }

      if (sourceType.HasValue)
      {
        // Written back so the leaf loader reads the resolved source from the params.
        loadParams.SourceType = sourceType;
        work = LoadSimpleResourceAsyncSwitch(loadParams, callback);
      }
      else
      {
        work = CreateLoadWork<T>();
        var enumerator = GetSourceTypePriorityList<T>();

        if (enumerator == null)
        {
          work.MarkCompleted();
          return work;
        }

        // The current value of the enumerator is stored in the closure.

        bool asyncCallback = false;
        Action<LodSimpleResource<T>> step = null;

        // Called first with null, then as the callback of each pending attempt. A null result
        // moves on to the next source; a non-null result or an exhausted list finishes the work.
        step = (resource) =>
        {
          bool finished = true;

          if (!work.IsCanceled)
          {
            // Synchronous attempts are resolved in this loop without recursion. Only an attempt
            // that is still pending breaks out, and the walk resumes here through its callback.
            while (resource == null && enumerator.MoveNext())
            {
              sourceType = enumerator.Current;
              // loadParams is shared between attempts, so the params show the source being tried
              // at that moment; the LOD lookup sets it back before each level.
              loadParams.SourceType = sourceType;

              var nextStepWork = LoadSimpleResourceAsyncSwitch(loadParams, step);

              if (nextStepWork.IsCompleted)
              {
                // Works from the switch come from CreateLoadWork<T>, so they are
                // LodResourceLoadWork<LodResource<T>> and this cast matches.
                resource = (nextStepWork as LodResourceLoadWork<LodResource<T>>).LoadedResource 
                  as LodSimpleResource<T>;
              }
              else
              {
                work.AddDependency(nextStepWork);
                finished = false;
                break;
              }
            }
          }

          if (finished && !work.IsCanceled)
          {
            work.SetLoadedResource(resource);
            work.MarkCompleted();

            if (callback != null && asyncCallback)
            {
              callback(resource);
            }
          }
        };

        step(null);

        asyncCallback = true;
      }

      return work;
    }

    private ResourceSourceType? GetDefaultSourceType<T>()
    {
      if (typeof(T) == typeof(Mesh))
      {
        return Helper.DefaultMeshSourceType;
      }
      else if (typeof(T) == typeof(Texture))
      {
        return Helper.DefaultTextureSourceType;
      }

      return null;
    }

    private IEnumerator<ResourceSourceType> GetSourceTypePriorityList<T>()
    {
      if (typeof(T) == typeof(Mesh))
      {
        return ((IEnumerable<ResourceSourceType>)Helper.MeshSourceTypePriorityList).GetEnumerator();
      }
      else if (typeof(T) == typeof(Texture))
      {
        return ((IEnumerable<ResourceSourceType>)Helper.TextureSourceTypePriorityList).GetEnumerator();
      }

      return null;
    }

    /// <summary>
    /// Walks down LOD levels when lookup is enabled, the request has a LOD and no custom full name
    /// is set. Each level goes through the source lookup, and the first non-null resource wins;
    /// exhausting the levels completes with null. A custom full name or a null LOD goes straight to
    /// the source lookup at the given LOD.
    /// </summary>
    private ILoadWorkInternal LoadSimpleResourceAsyncLodLookup<T>(
      LodSimpleResourceLoadParams loadParams, Action<LodSimpleResource<T>> callback) where T : UnityEngine.Object
    {
      ILoadWorkInternal work;

      int? lod = loadParams.Lod;

      if (!Helper.ResourceLODLookupEnabled || !lod.HasValue 
        || loadParams.CustomFullName != null)
      {
        work = LoadSimpleResourceAsyncSourceLookup(loadParams, callback);
      }
      else
      {
        work = CreateLoadWork<T>();
        var lodEnumerator = EnumerateLodsToLookup(lod.Value).GetEnumerator();
        // The source lookup writes the source it tries into loadParams; each level starts again
        // from the sources the caller asked for.
        ResourceSourceType? sourceType = loadParams.SourceType;

        bool asyncCallback = false;
        Action<LodSimpleResource<T>> step = null;

        step = (resource) =>
        {
          bool finished = true;

          if (!work.IsCanceled)
          {
            while (resource == null && lodEnumerator.MoveNext())
            {
              int? loadLod = lodEnumerator.Current;

              // The shared params are rewritten for each level, so after the walk they hold the
              // last level tried.
              loadParams.Lod = loadLod;
              loadParams.SourceType = sourceType;
              lod = loadLod;

              var nextStepWork = LoadSimpleResourceAsyncSourceLookup(loadParams, step);

              if (nextStepWork.IsCompleted)
              {
                resource = (nextStepWork as LodResourceLoadWork<LodResource<T>>).LoadedResource 
                  as LodSimpleResource<T>;
              }
              else
              {
                work.AddDependency(nextStepWork);
                finished = false;
                break;
              }
            }
          }

          if (finished && !work.IsCanceled)
          {
            work.SetLoadedResource(resource);
            work.MarkCompleted();

            if (callback != null && asyncCallback)
            {
              callback(resource);
            }
          }
        };

        step(null);

        asyncCallback = true;
      }

      return work;
    }

    /// <summary>
    /// Yields the entries of the helper list that are not above the requested LOD, from highest to
    /// lowest (assuming ascending order), then null as a last try. Example: with list {0, 1, 2, 4}
    /// and LOD 3, the scan stops at index 3 because 3 &lt; 4, and the loop yields 2, 1, 0 and then
    /// null. A LOD below every entry yields only null; with lookup disabled, nothing is yielded.
    /// </summary>
    private IEnumerable<int?> EnumerateLodsToLookup(int originalLod)
    {
      if (Helper.ResourceLODLookupEnabled)
      {   
        int lodIndex = 0;
        var lods = Helper.ResourceLookupSortedLODList;

        for (lodIndex = 0; lodIndex < lods.Length; lodIndex++)
        {
          if (originalLod < lods[lodIndex])
          {
            break;
          }
        }

        while (lodIndex >= 0)
        {
          lodIndex--;
          yield return lodIndex >= 0 ? (int?)lods[lodIndex] : null;
        }
      }

      yield break;
    } // EnumerateLodsToLookup

    /// <summary>
    /// Entry point for simple assets. A cache hit returns an already-completed work holding a new
    /// reference-counted handle, and the callback is not run. On a miss, loadFunction runs and its
    /// result is wrapped in a handle for the requested LOD, and wrapped again for the loaded level
    /// when a fallback level answered. Null params complete at once with nothing.
    /// </summary>
    private ILoadWorkInternal LoadSimpleResourceAsyncCacheLookup<T>(
      LodSimpleResourceLoadParams loadParams,
      Func<LodSimpleResourceLoadParams, Action<LodResource<T>>, ILoadWorkInternal> loadFunction,
      Action<LodResource<T>> callback) where T : UnityEngine.Object
    {
      ILoadWorkInternal work = null;

      if (loadParams == null)
      {
        work = CreateLoadWork<T>();
        work.MarkCompleted();
        return work;
      }

      string name = loadParams.Name;
      int? lod = loadParams.Lod;

      LodResource<T> cachedResource = GetCachedResource<T>(name, lod);

      if (cachedResource != null)
      {
        work = CreateLoadWork<T>();
        work.SetLoadedResource(cachedResource);
        work.MarkCompleted();
      }
      else
      {
        bool asyncCallback = false;

        // The work returned by loadFunction is the one handed to the caller, so this callback
        // replaces its result with the wrapped handle; completion itself is marked by the inner
        // loaders.
        Action<LodResource<T>> tmpCallback = (resArg) =>
        {
          if (!work.IsCanceled)
          {
            if (resArg != null)
            {
              // Example: LOD 2 is requested and level 1 is found. The first wrap reports LOD 2,
              // and because 1 differs from 2 that handle is wrapped again with LOD 1, which is
              // what the caller receives.
              int? originalLod = lod;
              var loadedLod = resArg.Lod;
              resArg = IncrementResourceRefCountInCache(resArg, originalLod);

              if (loadedLod != originalLod)
              {
                resArg = IncrementResourceRefCountInCache(resArg, loadedLod);
              }
            }

            work.SetLoadedResource(resArg);

            if (callback != null && asyncCallback)
            {
              callback(resArg);
            }
          }
        };

        work = loadFunction(loadParams, tmpCallback);

        // A load that finished before returning is wrapped here. asyncCallback is still false, so
        // the caller's callback is not run and the result is read from the work.
        if (work.IsCompleted)
        {
          tmpCallback((work as LodResourceLoadWork<LodResource<T>>).LoadedResource);
        }

        asyncCallback = true;
      }

      return work;
    }

    /// <summary>
    /// Each cache hit gets its own handle, so callers dispose independently and each disposal
    /// lowers the cache count by one.
    /// </summary>
    private LodResource<T> GetCachedResource<T>(string name, int? lod) where T : class
    {
      LodResource<T> cachedResource = LodResourceCache.GetResource<T>(name, lod);

      if (cachedResource != null)
      {
        return new RefCountedLodResource<T>(cachedResource);
      }

      return cachedResource;
    }

    /// <summary>
    /// Wraps a freshly loaded resource in a reference-counted handle under a custom LOD. When the
    /// cache already holds a resource with the same name and LOD, the cached one is shared and the
    /// new one is released.
    /// </summary>
    private LodResource<T> IncrementResourceRefCountInCache<T>(
      LodResource<T> resource, int? customLod) where T : class
    {
      if (resource == null)
      {
        return null;
      }

      if (LodResourceCache.HasResource<T>(resource.Name, resource.Lod))
      {
        // The cache entry is found by the fresh resource's own name and LOD, not by customLod,
        // which only sets what the new handle reports.
        var sharedResource = new RefCountedLodResource<T>(LodResourceCache.GetResource<T>(resource.Name, resource.Lod), customLod);
        resource.Dispose();
        resource = sharedResource;
      }
      else
      {
        // The temporary increment and decrement bracket the handle's own increment, so the count
        // ends exactly one above its starting value, and that reference is held by the new handle.
        LodResourceCache.IncrementRefCount(resource);
        var refCountedResource = new RefCountedLodResource<T>(resource, customLod);
        LodResourceCache.DecrementRefCount(resource);
        resource = refCountedResource;
      }

      return resource;
    }

    /// <summary>
    /// Nests the pipeline for simple assets: cache lookup outermost, the LOD walk inside it, and
    /// the source walk inside that.
    /// </summary>
    private ILoadWorkInternal LoadSimpleResourceAsync<T>(LodSimpleResourceLoadParams loadParams,
      Action<LodResource<T>> callback) where T : UnityEngine.Object
    {
      var work = LoadSimpleResourceAsyncCacheLookup(
        loadParams, (paramsArg, callbackArg) =>
        {
          return LoadSimpleResourceAsyncLodLookup<T>(paramsArg,
            (resArg) =>
            {
              callbackArg(resArg);
            });
        }, callback);

      return work;
    }

#region Loading Unity resources
    /// <summary>
    /// Chooses the wrapper by the asset's runtime type. Any other type yields null, which callers
    /// treat like a missing asset. Textures wrapped here use the short constructor, so they are not
    /// registered with TextureManager.
    /// </summary>
    private LodSimpleResource<T> CreateSimpleResourceInternal<T>(T asset, 
      string name, int? lod, ResourceSourceType sourceType) where T : UnityEngine.Object
    {
      if (asset is Mesh)
      {
        return new LodMesh(asset as Mesh, name, lod, sourceType) as LodSimpleResource<T>;
      }
      else if (asset is Texture)
      {
        return new LodTexture(asset as Texture, name, lod, sourceType) as LodSimpleResource<T>;
      }
      else if (asset is GameObject)
      {
        return new LodGameObject(asset as GameObject, name, lod, sourceType) as LodSimpleResource<T>;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Leaf loader for Unity resources. The path is built from the name combined with the LOD,
    /// unless CustomFullName supplies it directly, in which case the LOD is not applied to the
    /// path. The resource keeps the plain name and the requested LOD.
    /// </summary>
    private ILoadWorkInternal LoadAssetAsUnityResourceAsync<T>(
      LodSimpleResourceLoadParams loadParams, Action<LodSimpleResource<T>> callback) where T : UnityEngine.Object
    {
      var work = CreateLoadWork<T>();

      string name = loadParams.Name;
      int? lod = loadParams.Lod;
      string fullName = loadParams.CustomFullName;

      if (fullName == null)
      {
        name = Helper.CombineNameWithLOD(name, lod, typeof(T));
        fullName = Helper.GetUnityResourcePath(name, typeof(T));
      }

      UnityResourcesLoader.LoadAsync(fullName, (unityObject) =>
      {
        var asset = unityObject as T;

        // An object of the wrong type is unloaded at once, and the load is reported as missing.
        if (asset == null && unityObject != null)
        {
          UnityResourcesLoader.Unload(unityObject);
        }

        var resource = asset == null ? null :
          CreateSimpleResourceInternal(asset, loadParams.Name, lod, ResourceSourceType.UnityResource);

        // A result that arrives after a cancel is disposed instead of delivered, which queues its
        // asset for unloading.
        if (!work.IsCanceled)
        {
          work.SetLoadedResource(resource);
          work.MarkCompleted();

          if (callback != null)
          {
            callback(resource);
          }
        }
        else if (resource != null) {resource.Dispose();}
      });

      return work;
    }
#endregion

#region Loading StreamingAssets AssetBundle
    private ILoadWorkInternal LoadAssetAsStreamingAssetsAssetBundleAsync<T>(
      LodSimpleResourceLoadParams loadParams, Action<LodSimpleResource<T>> callback) where T : UnityEngine.Object
    {
      var work = CreateLoadWork<T>();

      string name = loadParams.Name;
      int? lod = loadParams.Lod;
      string fullName = loadParams.CustomFullName;

      if (fullName == null)
      {
        name = Helper.CombineNameWithLOD(name, lod, typeof(T));
        fullName = Helper.GetAssetBundleStreamingAssetsPath(name, typeof(T));
      }

      // The asset inside the bundle is looked up by the bundle file name without its extension.
      var assetName = Path.GetFileNameWithoutExtension(fullName);

      AssetBundleLoader.LoadAsset(fullName, assetName, (T asset) =>
      {
        var resource = asset == null ? null :
          CreateSimpleResourceInternal(asset, loadParams.Name, 
            lod, ResourceSourceType.StreamingAssetsAssetBundle);

        if (!work.IsCanceled)
        {
          work.SetLoadedResource(resource);
          work.MarkCompleted();

          if (callback != null)
          {
            callback(resource);
          }
        }
        else if (resource != null) {resource.Dispose();}
      });

      return work;
    }
#endregion

#region Loading downloadable AssetBundle
    /// <summary>
    /// For downloadable bundles, the LOD is always folded into the name, and CustomFullName
    /// replaces only the server address; the local download path is always derived. An existing
    /// local file is loaded without contacting the server. Otherwise a download is queued, and a
    /// Complete or NotModified status then loads the file.
    /// </summary>
    private ILoadWorkInternal LoadAssetAsDownlodableAssetBundleAsync<T>(
      LodSimpleResourceLoadParams loadParams, Action<LodSimpleResource<T>> callback) where T : UnityEngine.Object
    {
      var work = CreateLoadWork<T>();

      string name = loadParams.Name;
      int? lod = loadParams.Lod;
      name = Helper.CombineNameWithLOD(name, lod, typeof(T));

      string remoteUrl = loadParams.CustomFullName;

      if (remoteUrl == null)
      {
        remoteUrl = Helper.GetAssetBundleServerUri(name, null, typeof(T));
      }

      string fullPath = Helper.GetAssetBundleDownloadPath(name, typeof(T));
      string shortName = Path.GetFileNameWithoutExtension(fullPath);

      Action loadLocal = () =>
        {
          AssetBundleLoader.LoadAsset(fullPath, shortName, (T asset) =>
          {
            var resource = asset == null ? null :
              CreateSimpleResourceInternal(asset, 
                loadParams.Name, lod, ResourceSourceType.DownloadableAssetBundle);

            if (!work.IsCanceled)
            {
              work.SetLoadedResource(resource);
              work.MarkCompleted();

              if (callback != null)
              {
                callback(resource);
              }
            }
            else if (resource != null) {resource.Dispose();}
          });
        };

      if (File.Exists(fullPath))
      {
        loadLocal();
      }
      else
      {
        Network.DownloadFile.EnqueueLoadWithCheck(new Uri(remoteUrl), fullPath, 
          (status) =>
          {
            if (status == Network.DownloadFile.DownloadStatus.Complete || 
              status == Network.DownloadFile.DownloadStatus.NotModified)
            {
              loadLocal();
            }
            else
            {
              // Any other download status completes the work empty and defers the null callback
              // through Dispatcher.Add.
              if (!work.IsCanceled)
              {
                work.MarkCompleted();

                if (callback != null)
                {
                  Dispatcher.Add(()=> {callback(null);});
                }
              }
            }
          });
      }

      return work;
    }
#endregion

#region Loading local AssetBundle
    /// <summary>
    /// For local bundles, a custom full name has its extension removed and the LOD folded in. The
    /// asset name is taken before ".unity3d" is appended. A missing file completes synchronously
    /// with no resource.
    /// </summary>
    private ILoadWorkInternal LoadAssetAsLocalAssetBundleAsync<T>(
      LodSimpleResourceLoadParams loadParams, Action<LodSimpleResource<T>> callback) where T : UnityEngine.Object
    {
      var work = CreateLoadWork<T>();

      string name = loadParams.Name;
      int? lod = loadParams.Lod;
      string fullName = loadParams.CustomFullName;

      if (fullName == null)
      {
        name = Helper.CombineNameWithLOD(name, lod, typeof(T));
        fullName = Helper.GetAssetBundleLocalPath(name, typeof(T));
      }
      else
      {
        fullName = Path.ChangeExtension(fullName, null);
        fullName = Helper.CombineNameWithLOD(fullName, lod, typeof(T));
      }

      string assetName = Path.GetFileNameWithoutExtension(fullName);

      if (!fullName.EndsWith(".unity3d"))
      {
        fullName += ".unity3d";
      }

      if (!File.Exists(fullName))
      {
        work.MarkCompleted();
        return work;
      }

      AssetBundleLoader.LoadAsset(fullName, assetName, (T asset) =>
      {
        var resource = asset == null ? null :
          CreateSimpleResourceInternal(asset, loadParams.Name, 
            lod, ResourceSourceType.LocalAssetBundle);

        if (!work.IsCanceled)
        {
          work.SetLoadedResource(resource);
          work.MarkCompleted();

          if (callback != null)
          {
            callback(resource);
          }
        }
        else if (resource != null) {resource.Dispose();}
      });

      return work;
    }
#endregion

#region Loading StreamingAssets texture file
    /// <summary>
    /// Plain-file textures need a LOD because the texture size is derived from it; without one, the
    /// work completes empty at once. A custom name is relative to Application.streamingAssetsPath,
    /// and existence is checked through TextureManager rather than File.Exists.
    /// </summary>
    private ILoadWorkInternal LoadTextureAsStreamingAssetsFileAsync(LodTextureLoadParams loadParams,
			Action<LodTexture> callback)
    {
      var work = CreateLoadWork<Texture>();

      string name = loadParams.Name;
      int? lod = loadParams.Lod;
      if (!lod.HasValue)
      {
        work.MarkCompleted();
        return work;
      }

      string path = loadParams.CustomFullName;

      if (path != null)
      {
        path = Path.Combine(Application.streamingAssetsPath, path);
      }
      else
      {
        path = Helper.GetFileStreamingAssetsPath(
          name, loadParams.TextureFormat, typeof(Texture));
      }

      if (!TextureManager.Instance.FileExists(path))
      {
        work.MarkCompleted();
        return work;
      }

      LoadTextureInternal(path, loadParams.Name, lod.Value, ResourceSourceType.StreamingAssetsFile, 
				(texRes) =>
				{
					if (!work.IsCanceled)
					{
						work.SetLoadedResource(texRes);
						work.MarkCompleted();

						if (callback != null)
						{
							callback(texRes);
						}
					}
					else if (texRes != null) {texRes.Dispose();}
				});

      return work;
    }
#endregion

#region Loading downloadable texture file
    /// <summary>
    /// Here CustomFullName is only the remote address; the download path is always derived from the
    /// name and texture format. An existing file is used directly; otherwise the file is downloaded
    /// first and then loaded.
    /// </summary>
    private ILoadWorkInternal LoadTextureAsDownloadableFileAsync(LodTextureLoadParams loadParams,
      Action<LodTexture> callback)
    {
      var work = CreateLoadWork<Texture>();

      string name = loadParams.Name;
      int? lod = loadParams.Lod;
      if (!lod.HasValue)
      {
        work.MarkCompleted();
        return work;
      }

      string remoteUrl = loadParams.CustomFullName;

      if (remoteUrl == null)
      {
        remoteUrl = Helper.GetFileServerUri(
          name, loadParams.TextureFormat, null, typeof(Texture));
      }

      string path = Helper.GetFileDownloadPath(name, loadParams.TextureFormat, typeof(Texture));

      Action<LodTexture> tmpCallback =
        (texRes) =>
        {
          if (!work.IsCanceled)
          {
            work.SetLoadedResource(texRes);
            work.MarkCompleted();

            if (callback != null)
            {
              callback(texRes);
            }
          }
          else if (texRes != null) {texRes.Dispose();}
        };

      if (File.Exists(path))
      {
        LoadTextureInternal(path, loadParams.Name, lod.Value, ResourceSourceType.DownloadableFile, tmpCallback);
      }
      else
      {
        Network.DownloadFile.EnqueueLoadWithCheck(new Uri(remoteUrl), path, 
          (status) =>
          {
            if (status == Network.DownloadFile.DownloadStatus.Complete || 
              status == Network.DownloadFile.DownloadStatus.NotModified)
            {
              LoadTextureInternal(path, loadParams.Name, lod.Value, ResourceSourceType.DownloadableFile, tmpCallback);
            }
            else
            {
              if (!work.IsCanceled)
              {
                // Any other download status completes the work with no resource, and the null
                // callback is deferred through Dispatcher.Add.
                work.MarkCompleted();

                if (callback != null)
                {
                  Dispatcher.Add(()=> {callback(null);});
                }
              }
            }
          });
      }

      return work;
    }
#endregion

#region Loading local texture file
    /// <summary>
    /// A CustomFullName is used as the complete local path; otherwise the helper builds the path
    /// from the name and texture format.
    /// </summary>
    private ILoadWorkInternal LoadTextureAsLocalFileAsync(LodTextureLoadParams loadParams,
      Action<LodTexture> callback)
    {
      var work = CreateLoadWork<Texture>();

      string name = loadParams.Name;
      int? lod = loadParams.Lod;
      if (!lod.HasValue)
      {
        work.MarkCompleted();
        return work;
      }

      string path = loadParams.CustomFullName;

      if (path == null)
      {
        path = Helper.GetFileLocalPath(
          name, loadParams.TextureFormat, typeof(Texture));
      }

      if (!File.Exists(path))
      {
        work.MarkCompleted();
        return work;
      }

      LoadTextureInternal(path, loadParams.Name, lod.Value, ResourceSourceType.LocalFile, 
        (texRes) =>
        {
          if (!work.IsCanceled)
          {
            work.SetLoadedResource(texRes);
            work.MarkCompleted();

            if (callback != null)
            {
              callback(texRes);
            }
          }
          else if (texRes != null) {texRes.Dispose();}
        });

      return work;
    }
    #endregion

#region Loading texture from files
    /// <summary>
    /// Strips the extension to get the key passed to TextureManager, adds a file scheme for
    /// downloaded and local files, and maps the LOD to a desired size. Example: "textures/bark.png"
    /// becomes the key "textures/bark". The callback is deferred through Dispatcher.Add.
    /// </summary>
    private void LoadTextureInternal(string path, string name, int lod, ResourceSourceType sourceType,
      Action<LodTexture> callback)
    {
      string ext = Path.GetExtension(path);
      string pathWithoutExt = path.Substring(0, path.Length - ext.Length);

      if (sourceType == ResourceSourceType.DownloadableFile || sourceType == ResourceSourceType.LocalFile)
      {
        pathWithoutExt = Utils.AddFileScheme(pathWithoutExt);
      }

      int desiredSize = Helper.LODToDesiredSize(lod);

      Action<UnityEngine.Texture> textureCallback = (texture) =>
      {
        // The same key and size are stored in the LodTexture, so its disposal releases exactly the
        // reference added by this constructor.
        LodTexture lodRes = texture == null ? null : 
          new LodTexture(texture, name, lod, sourceType, pathWithoutExt, desiredSize);

        if (callback != null)
        {
          Dispatcher.Add(() => {callback(lodRes);});
        }
      };

      TextureManager.Instance.GetTexture(pathWithoutExt, desiredSize, textureCallback);
    }
    #endregion

#region Asset loading work enqueueing
    /// <summary>
    /// A cache hit returns at once without taking a queue place. A miss enqueues loadFunction,
    /// which runs the full load when its turn comes.
    /// </summary>
    private ILoadWorkInternal EnqueueLoadSimpleResource<T>(
      LodSimpleResourceLoadParams loadParams, 
      Func<Action<LodResource<T>>, ILoadWorkInternal> loadFunction,
      Action<LodResource<T>> callback) where T : UnityEngine.Object
    {
      return LoadSimpleResourceAsyncCacheLookup(
        loadParams, (paramsArg, callbackArg) =>
        {
          return EnqueueLoadResource<T, LodResource<T>>(loadFunction, callbackArg);
        }, callback);
    }

    private ILoadWorkInternal EnqueueLoadMaterial(LodMaterialLoadParams loadParams, 
      Func<Action<LodResource<Material>>, ILoadWorkInternal> loadFunction, 
      Action<LodResource<Material>> callback)
    {
      // When all textures of the material are already cached, the material is
      // loaded directly; otherwise the load is enqueued.
      ILoadWorkInternal work = null;
      bool allTextsInMemory = true;

      Material material = loadParams.MaterialToFill;

      // A temporary material is built from the shader only to learn which texture properties
      // exist; it is destroyed right after the check below.
      if (material == null)
      {
        Shader shader = loadParams.ShaderName == null ? null : 
          Shader.Find(loadParams.ShaderName);

        if (shader == null)
        {
          work = CreateLoadWork<Material>();
          work.MarkCompleted();
          return work;
        }
        else
        {
          material = new Material(shader);
        }
      }

      var texNames = loadParams.MaterialTextureNames ?? Helper.MaterialTextureNames;

      foreach (var texSuffix in texNames)
      {
        string shaderTexName = Helper.GetShaderTextureName(texSuffix);
        if (!material.HasProperty(shaderTexName))
        {
          continue;
        }

        LodMaterialTextureLoadParams texOtherParams = null;

        if (loadParams.MaterialTextureNameToParams != null)
        {
          loadParams.MaterialTextureNameToParams.TryGetValue(texSuffix, out texOtherParams);
        }

        string texName = texOtherParams != null ? texOtherParams.Name : null;

        if (texName == null)
        {
          texName = Helper.CombineMaterialTextureName(loadParams.Name, texSuffix, typeof(Texture));
        }

        // Checked at the material's requested LOD; a single texture missing from the cache is
        // enough to send the load to the queue.
        if (!LodResourceCache.HasResource<Texture>(texName, loadParams.Lod))
        {
          allTextsInMemory = false;
          break;
        }
      }

      if (material != loadParams.MaterialToFill)
      {
        UnityEngine.Object.Destroy(material);
      }

      if (allTextsInMemory)
      {
        work = loadFunction(callback);
      }
      else
      {
        work = EnqueueLoadResource<Material, LodResource<Material>>(loadFunction, callback);
      }

      return work;
    }

    private ILoadWorkInternal EnqueueLoadMeshAndMaterial(
      Func<Action<LodMeshAndMaterial>, ILoadWorkInternal> loadFunction, 
      Action<LodMeshAndMaterial> callback)
    {
      return EnqueueLoadResource<MeshAndMaterial, LodMeshAndMaterial>(loadFunction, callback);
    }

    /// <summary>
    /// Generic queue wrapper. The outer work is returned at once, with the queue item as its
    /// dependency. When the item runs, it starts the real load. Once the result arrives, the outer
    /// work completes, the callback runs, and completion() is deferred through Dispatcher.Add. If
    /// the nested load is still pending, a cancel also calls completion(), since tmpCallback no
    /// longer does so after a cancel.
    /// </summary>
    private ILoadWorkInternal EnqueueLoadResource<TResource, TLodResource>(
      Func<Action<TLodResource>, ILoadWorkInternal> loadFunction, 
      Action<TLodResource> callback) where TResource : class where TLodResource : class
    {
      var work = CreateLoadWork<TResource>();

      bool asyncCallback = false;

      var queueWork = loadQueue.EnqueueWork(
        (completion) =>
        {
          Action<TLodResource> tmpCallback = (resource) =>
          {
            if (!work.IsCanceled)
            {
              work.SetLoadedResource(resource);
              work.MarkCompleted();

              try
              {
                // Exceptions thrown by the callback are logged and swallowed, so completion() is
                // still scheduled.
                if (callback != null)
                {
                  // If the queue runs the item inside EnqueueWork and the load finishes there,
                  // asyncCallback is still false and only the work carries the result.
                  if (asyncCallback)
                  {
                    callback(resource);
                  }
                }
              }
              catch (Exception ex)
              {
                Debug.LogError("LodResourceLoader.EnqueueLoadResource: callback crash: " +
                  ex.Message + "\n" + ex.StackTrace);
              }

              Dispatcher.Add(() =>
              {
                completion();
              });
            }
          };

          var nestedWork = loadFunction(tmpCallback);

          if (nestedWork.IsCompleted)
          {
            tmpCallback((nestedWork as LodResourceLoadWork<TLodResource>).LoadedResource);
          }
          else
          {
            work.AddDependency(nestedWork);
            work.AddDependency(new CallActionCancelable(() => {completion();}));
          }
        });

      asyncCallback = true;

      work.AddDependency(queueWork);
      return work;
    }
#endregion

    /// <summary>
    /// Mesh-and-material loads use the pair type as their resource; every other type gets
    /// LodResourceLoadWork&lt;LodResource&lt;T&gt;&gt;, which is what the casts throughout this
    /// class expect.
    /// </summary>
    private ILoadWorkInternal CreateLoadWork<T>() where T : class
    {
      if (typeof(T) == typeof(MeshAndMaterial))
      {
        return new LodResourceLoadWork<LodMeshAndMaterial>();
      }
      else
      {
        return new LodResourceLoadWork<LodResource<T>>();
      }
    }

    private static LodResourceLoader mainLoader = new LodResourceLoader();
    /// <summary>
    /// One queue per loader instance, shared by all of its Enqueue methods.
    /// </summary>
    private readonly AsyncWorkQueue loadQueue = new AsyncWorkQueue();
  } // class LodResourceLoader.
}
