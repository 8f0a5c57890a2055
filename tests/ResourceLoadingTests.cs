// Resource loading: LodResourceLoader by name and level of detail from its sources, its cache, CDN
// downloads, the loader objects, TextureManager through the texture plug-in, and the older loaders.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using Evrerel;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test gets a fresh instance with its own folder; the constructor and Dispose reset the
/// engine, while the MainLoader and TextureManager outlive the tests.
/// </summary>
public class ResourceLoadingTests : IDisposable
{
	// A name of this test alone; the local sources find it in the run's persistent (temporary) folder.
	private readonly string name = "lod-" + Guid.NewGuid().ToString("N");
	/// <summary>
	/// The loader and its cache are shared by all tests; the unique name in each path keeps their
	/// entries apart.
	/// </summary>
	private readonly LodResourceLoader loader = LodResourceLoader.MainLoader;

	public ResourceLoadingTests()
	{
		// Reset destroys engine objects, so the dispatcher and the texture object are made after
		// it.
		EngineHost.Reset();
		Dispatcher.EnsureDispatcher();
		// The texture manager is made once a run (here at the latest) with the object the plug-in
		// answers; Reset destroyed that object, so it is made again.
		if (TextureManager.Instance != null && GameObject.Find("QLoaderGameObject") == null)
		{
			new GameObject("QLoaderGameObject").AddComponent<TextureManagerDispatcher>();
		}
	}

	public void Dispose()
	{
		EngineHost.Reset();
		// Only this test's folder is removed; the persistent folder itself is shared.
		if (Directory.Exists(Folder))
		{
			Directory.Delete(Folder, true);
		}
	}

	private string Folder
	{
		get { return Path.Combine(Application.persistentDataPath, name); }
	}

	private void Put(string path, byte[] data)
	{
		// Paths are relative to the test folder: Put("Mesh/Earth02.unity3d", …) writes
		// <persistent>/<name>/Mesh/Earth02.unity3d.
		string file = Path.Combine(Folder, path);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllBytes(file, data);
	}

	// An asset bundle holding one asset.
	private static byte[] Bundle(string asset, byte[] data)
	{
		var stream = new MemoryStream();
		// leaveOpen keeps the MemoryStream usable after the archive is disposed, and the archive
		// has to be disposed before ToArray for the zip to be complete.
		using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
		using (var entry = zip.CreateEntry(asset).Open())
		{
			entry.Write(data, 0, data.Length);
		}
		return stream.ToArray();
	}

	// A mesh (Wavefront text) of 3 or 4 corners.
	private static byte[] Obj(int corners)
	{
		// The tests tell levels apart by vertexCount: 3 for the triangle, 4 for the square.
		return Encoding.ASCII.GetBytes(corners == 3 ? "v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n" : "v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nf 1 2 3 4\n");
	}

	// The header of a square PVR (version 3) texture, all the plug-in reads.
	private static byte[] Pvr(int size)
	{
		var header = new byte[52];
		// 13 ints of 4 bytes fill the 52-byte header; size goes into the seventh and eighth ints,
		// so both sides match.
		Buffer.BlockCopy(new int[] { 0x03525650, 0, 6, 0, 0, 0, size, size, 1, 1, 1, 1, 0 }, 0, header, 0, 52);
		return header;
	}

	// A loader object on go for the planet's mesh (from a local bundle) and textures.
	private LodResourceLoaderObject Planet(GameObject go)
	{
		var planet = go.AddComponent<LodResourceLoaderObject>();
		planet.meshFilter = go.AddComponent<MeshFilter>();
		planet.meshRenderer = go.AddComponent<MeshRenderer>();
		planet.shaders = new[] { "Sprites/Default" };
		// Mesh and textures share one path, so the mesh is found under Mesh/ and the textures
		// under their own folders, such as Main/.
		planet.meshPath = planet.texturesPath = name + "/Earth";
		planet.meshType = ResourceSourceType.LocalAssetBundle;
		return planet;
	}

	private static void Wait(Func<bool> done)
	{
		// At most 600 frames with 5 ms sleeps give background reads time; the final assertion
		// fails the test instead of looping forever.
		for (int frame = 0; !done() && frame < 600; frame++)
		{
			EngineHost.Step();
			Thread.Sleep(5);
		}
		Assert.True(done());
	}

	[Fact]
	public void LoadsEachKindByNameAndLevelThenFromTheCache()
	{
		Put("Mesh/Earth02.unity3d", Bundle("Earth02.obj", Obj(3)));
		Put("Main/Earth.pvr", Pvr(1024));
		LodMeshAndMaterial planet = null;
		LodResource<Texture> small = null;
		LodResource<GameObject> item = null;

		// Level 2 of name/Earth is looked for as Mesh/Earth02.unity3d, the two-digit level added
		// to the file name.
		loader.LoadMeshAndMaterialAsync("Sprites/Default", name + "/Earth", null, 2, result => planet = result);
		loader.LoadTextureAsync(name + "/Main/Earth", 0, result => small = result);
		loader.LoadGameObjectAsync("Prefabs/Interface/ListItem", 1, result => item = result, ResourceSourceType.UnityResource);
		Wait(() => planet != null && small != null && item != null);

		// Level 2 asks a 512 texture of the 1024 picture, level 0 a 128 one.
		Assert.Equal(3, planet.LodMesh.Asset.vertexCount);
		Assert.Equal(512, planet.LodMaterial.Asset.mainTexture.width);
		Assert.Equal(128, small.Asset.width);
		Assert.Equal("ListItem", item.Asset.name);
		// A repeat load of the same name and level completes at once from the cache, with no
		// callback needed, and gives the same mesh.
		var cached = loader.LoadMeshAsync(name + "/Earth", 2, null);
		Assert.True(cached.IsCompleted);
		Assert.Same(planet.LodMesh.Asset, cached.LoadedResource.Asset);
	}

	[Fact]
	public void FallsBackToALowerLevelAndTakesTheFirstSourceThatHasIt()
	{
		Put("Mesh/Earth00.unity3d", Bundle("Earth00.obj", Obj(4)));
		Put("Main/Earth01.unity3d", Bundle("Earth01.png", new Texture2D(4, 4).EncodeToPNG()));
		Put("Main/Earth.pvr", Pvr(64));
		LodResource<Mesh> mesh = null;
		LodResource<Texture> texture = null;

		// No level-3 mesh exists, so the loader is expected to step down to level 0 (Earth00), the
		// 4-corner mesh.
		loader.LoadMeshAsync(name + "/Earth", 3, result => mesh = result);
		// Both a level-1 bundle (4 px) and a .pvr file (64 px) exist; width 4 shows which one was
		// taken.
		loader.LoadTextureAsync(name + "/Main/Earth", 1, result => texture = result);
		Wait(() => mesh != null && texture != null);

		Assert.Equal(0, mesh.Lod);
		Assert.Equal(4, mesh.Asset.vertexCount);
		// A local bundle comes before a local file in the helper's list.
		Assert.Equal(4, texture.Asset.width);
	}

	[Fact]
	public void EachLowerLevelIsLookedForInEverySourceAgain()
	{
		// Level 1 is looked for in every source, a local file last; level 0 is in a local bundle.
		Put("Main/Earth00.unity3d", Bundle("Earth00.png", new Texture2D(4, 4).EncodeToPNG()));
		LodResource<Texture> texture = null;

		// Level 1 is in no source, so the result comes from the level-0 bundle and reports Lod 0.
		loader.LoadTextureAsync(name + "/Main/Earth", 1, result => texture = result);
		Wait(() => texture != null);

		Assert.Equal(0, texture.Lod);
	}

	[Fact]
	public void DownloadsAMissingBundleFromTheCdn()
	{
		using (var server = new ServerStandIn())
		{
			// Served as AssetBundles/<name>/Mesh/Earth01 without an extension; the download is
			// expected to be stored as Mesh/Earth01.unity3d in the test folder.
			server.Serve("cdn.example", "AssetBundles/" + name + "/Mesh/Earth01", Bundle("Earth01.obj", Obj(3)));
			LodResource<Mesh> mesh = null;

			loader.LoadMeshAsync(name + "/Earth", 1, result => mesh = result, ResourceSourceType.DownloadableAssetBundle);
			Wait(() => mesh != null);

			Assert.Equal(3, mesh.Asset.vertexCount);
			Assert.True(File.Exists(Path.Combine(Folder, "Mesh", "Earth01.unity3d")));
		}
	}

	[Fact]
	public void CacheCountsReferencesKeepsPersistentOnesAndUnloadsWhatIsDisposed()
	{
		Put("Mesh/Earth01.unity3d", Bundle("Earth01.obj", Obj(3)));
		LodResource<Mesh> first = null;
		loader.LoadMeshAsync(name + "/Earth", 1, result => first = result);
		Wait(() => first != null);
		Mesh mesh = first.Asset;
		// This load comes from the cache and adds a second reference to the same mesh.
		var second = loader.LoadMeshAsync(name + "/Earth", 1, null).LoadedResource;

		first.Dispose();
		EngineHost.Run(0.1f);
		// A destroyed UnityEngine.Object converts to false, so this checks that the mesh survives
		// losing one of its two references.
		Assert.True(mesh);
		second.Dispose();
		EngineHost.Run(0.1f);
		Assert.False(mesh);
		Assert.False(LodResourceCache.HasResource<Mesh>(name + "/Earth", 1));

		LodResource<Mesh> kept = null;
		// The last argument marks the resource persistent: it stays after its references go, until
		// RemoveAndDisposeUnusedPersistentResources.
		loader.LoadMeshAsync(name + "/Earth", 1, result => kept = result, null, null, true);
		Wait(() => kept != null);
		mesh = kept.Asset;
		loader.LoadMeshAsync(name + "/Earth", 1, null).LoadedResource.Dispose();
		EngineHost.Run(0.1f);
		Assert.True(mesh);
		LodResourceCache.RemoveAndDisposeUnusedPersistentResources();
		EngineHost.Run(0.1f);
		Assert.False(mesh);

		// An enqueued load holds one reference, which goes with its handle.
		kept = null;
		loader.EnqueueLoadMeshAsync(name + "/Earth", 1, result => kept = result);
		Wait(() => kept != null);
		mesh = kept.Asset;
		kept.Dispose();
		EngineHost.Run(0.1f);
		Assert.False(mesh);
		Assert.False(LodResourceCache.HasResource<Mesh>(name + "/Earth", 1));
	}

	[Fact]
	public void ALoadAnsweredFromTheCacheIsPinnedOnlyWhenAskedTo()
	{
		Put("Mesh/Earth01.unity3d", Bundle("Earth01.obj", Obj(3)));
		LodResource<Mesh> first = null;
		loader.LoadMeshAsync(name + "/Earth", 1, result => first = result);
		Wait(() => first != null);
		Mesh mesh = first.Asset;

		// With the last argument false the cached answer is not pinned, so the two Dispose calls
		// are enough to unload the mesh.
		var cached = loader.LoadMeshAsync(name + "/Earth", 1, null, null, null, false);
		Assert.True(cached.IsCompleted);
		cached.LoadedResource.Dispose();
		first.Dispose();
		EngineHost.Run(0.1f);

		Assert.False(mesh);
	}

	[Fact]
	public void TheWorkQueueStartsWorkEnqueuedByARunningItemAfterIt()
	{
		var queue = new AsyncWorkQueue();
		var started = new List<string>();
		Action finishOuter = null;
		// The outer item keeps its finish action without calling it, so it is still running when
		// the inner item is enqueued.
		queue.EnqueueWork(finish => {
			started.Add("outer");
			queue.EnqueueWork(done => started.Add("inner"));
			finishOuter = finish;
		});

		Assert.Equal(new[] { "outer" }, started.ToArray());
		finishOuter();
		// After finish, one frame is expected to start the inner item.
		EngineHost.Step();
		Assert.Equal(new[] { "outer", "inner" }, started.ToArray());
	}

	[Fact]
	public void CancelledWorkGivesNothingAndLeaksNothing()
	{
		Put("Mesh/Earth01.unity3d", Bundle("Earth01.obj", Obj(3)));
		Put("Main/Earth.pvr", Pvr(256));
		LodResource<Mesh> held = null;
		loader.LoadMeshAsync(name + "/Earth", 1, result => held = result);
		Wait(() => held != null);
		Mesh mesh = held.Asset;
		bool answered = false;

		// The mesh comes at once from the cache, the texture file is being read: the cancel comes between.
		loader.LoadMeshAndMaterialAsync("Sprites/Default", name + "/Earth", null, 1, result => answered = true,
			null, ResourceSourceType.LocalFile).Cancel();
		// Half a second lets the file read end; the cancelled load must neither call back nor keep
		// the mesh or texture alive.
		EngineHost.Run(0.5f);
		held.Dispose();
		EngineHost.Run(0.1f);

		Assert.False(answered);
		Assert.False(mesh);
		// No 256 texture is left in the manager, so the cancelled read's result was released.
		Assert.Null(TextureManager.Instance.GetTextureSimple(Utils.AddFileScheme(Path.Combine(Folder, "Main", "Earth")), 256));

		// A material whose first texture is missing is cancelled while its second one is read.
		Put("Night/Earth.pvr", Pvr(256));
		File.Delete(Path.Combine(Folder, "Main", "Earth.pvr"));
		var material = new Material(Shader.Find("Sprites/Default"));
		// With Main/Earth.pvr deleted, the file read when the load is cancelled is the one under
		// Night/, checked below.
		material.SetTexture("_NightTex", null);
		var night = loader.LoadMaterialAsync(material, name + "/Earth", 1, result => answered = true, ResourceSourceType.LocalFile);
		night.Cancel();
		EngineHost.Run(0.5f);
		Assert.False(answered);
		Assert.Null(TextureManager.Instance.GetTextureSimple(Utils.AddFileScheme(Path.Combine(Folder, "Night", "Earth")), 256));
	}

	[Fact]
	public void LoaderObjectsLoadTheirLevelAndSwapItWhenItChanges()
	{
		Put("Mesh/Earth00.unity3d", Bundle("Earth00.obj", Obj(3)));
		Put("Mesh/Earth01.unity3d", Bundle("Earth01.obj", Obj(4)));
		Put("Main/Earth.pvr", Pvr(256));
		Put("Prefab/Ship00.unity3d", Bundle("Ship00.json", Encoding.ASCII.GetBytes("{\"prefab\": {}}")));
		Put("Prefab/Ship01.unity3d", Bundle("Ship01.json", Encoding.ASCII.GetBytes("{\"prefab\": {}}")));
		int level = 0;
		var loaded = new List<string>();
		var go = new GameObject("Planet");
		var planet = Planet(go);
		planet.texturesType = ResourceSourceType.LocalFile;
		var ship = go.AddComponent<PrefabResourceLoaderObject>();
		ship.sourcePath = name + "/Ship";
		ship.sourceType = ResourceSourceType.LocalAssetBundle;
		// Both objects read the level from this local, so changing it later makes them load the
		// other level.
		planet.NeededLOD = ship.NeededLOD = () => level;
		planet.LoadingComplete = lod => loaded.Add("planet " + lod);
		ship.LoadingComplete = lod => loaded.Add("ship " + lod);
		planet.isAutoLoad = ship.isAutoLoad = true;

		Wait(() => loaded.Count == 2);
		Assert.Equal(3, planet.meshFilter.sharedMesh.vertexCount);
		// Level 0 asks a 128 texture of the 256 picture; after the switch, level 1 gives the full
		// 256.
		Assert.Equal(128, planet.meshRenderer.sharedMaterial.mainTexture.width);
		Assert.Equal("Ship00(Clone)", ship.lodGameObject.name);

		level = 1;
		Wait(() => loaded.Count == 4);
		Assert.Equal(4, planet.meshFilter.sharedMesh.vertexCount);
		Assert.Equal(256, planet.meshRenderer.sharedMaterial.mainTexture.width);
		Assert.Equal("Ship01(Clone)", ship.lodGameObject.name);
		// The instance is made a child of the loader object's GameObject.
		Assert.Same(go.transform, ship.lodGameObject.transform.parent);
		Assert.Equal(new[] { "planet 0", "ship 0", "planet 1", "ship 1" }, loaded.ToArray());
	}

	[Fact]
	public void LoaderObjectsWithoutALevelLoadWithoutOne()
	{
		Put("Mesh/Earth.unity3d", Bundle("Earth.obj", Obj(3)));
		Put("Main/Earth.unity3d", Bundle("Earth.png", new Texture2D(4, 4).EncodeToPNG()));
		var loaded = new List<string>();
		// Runs once with mesh and material loaded separately and once together.
		foreach (bool notSynced in new[] { true, false })
		{
			var go = new GameObject("Planet");
			var planet = Planet(go);
			planet.texturesType = ResourceSourceType.LocalAssetBundle;
			planet.meshAndMaterialAreNotSynced = notSynced;
			// The mesh is read when LoadingComplete fires, so the test shows it is already set in
			// both modes.
			planet.LoadingComplete = lod => loaded.Add(notSynced + " " + planet.meshFilter.sharedMesh.vertexCount);
			planet.LoadResources();
			Wait(() => loaded.Count > 0);
			Assert.Equal(notSynced + " 3", loaded[0]);
			loaded.Clear();
		}
	}

	[Fact]
	public void APrefabUnloadedWhileTheNextLevelLoadsGoesAtOnceAndTheReloadShows()
	{
		Put("Prefab/Ship00.unity3d", Bundle("Ship00.json", Encoding.ASCII.GetBytes("{\"prefab\": {}}")));
		Put("Prefab/Ship01.unity3d", Bundle("Ship01.json", Encoding.ASCII.GetBytes("{\"prefab\": {}}")));
		int level = 0;
		var ship = new GameObject("Ship").AddComponent<PrefabResourceLoaderObject>();
		ship.sourcePath = name + "/Ship";
		ship.sourceType = ResourceSourceType.LocalAssetBundle;
		ship.NeededLOD = () => level;
		ship.LoadResources();
		Wait(() => ship.lodGameObject != null);
		GameObject first = ship.lodGameObject;

		level = 1;
		ship.LoadResources();
		// The level-1 load is still in flight when the object is unloaded.
		Assert.True(ship.IsLoading);
		ship.UnloadResources();
		// One frame is enough for the level-0 instance to be destroyed.
		EngineHost.Step();

		Assert.False(first);
		// The level is asked again, and that load is not dropped.
		ship.LoadResources();
		Wait(() => ship.lodGameObject != null);
		Assert.Equal("Ship01(Clone)", ship.lodGameObject.name);
	}

	[Fact]
	public void TextureManagerLoadsThroughThePluginAndFreesAtTheLastReference()
	{
		Put("Sky.pvr", Pvr(64));
		string path = Path.Combine(Folder, "Sky");
		var manager = TextureManager.Instance;
		Texture sky = null;
		Texture again = null;

		Assert.True(manager.FileExists(path + ".pvr"));
		Assert.False(manager.FileExists(path + ".png"));
		// Asks for 32 of a 64 picture; the width check shows the texture comes at the size asked.
		manager.GetTexture(path, 32, texture => sky = texture);
		Wait(() => sky != null);
		// The texture is expected freed after one RemoveRef, so only this AddRef counts and the
		// GetTexture calls add no reference.
		manager.AddRef(path, 32, sky);
		manager.GetTexture(path, 32, texture => again = texture);

		Assert.Equal(32, sky.width);
		Assert.Same(sky, again);
		manager.RemoveRef(path, 32);
		Assert.False(sky);
	}

	[Fact]
	public void TheTextureQueueGoesOnPastAnItemUnloadedInFlight()
	{
		Put("Sky.pvr", Pvr(64));
		Put("Sea.pvr", Pvr(32));
		var sky = new TextureLoadItem(Path.Combine(Folder, "Sky"), 64);
		// Sea asks for 64 but its file holds 32, and the result is 32 wide: the file's size is
		// kept, not scaled up.
		var sea = new TextureLoadItem(Path.Combine(Folder, "Sea"), 64);
		var loaded = new List<string>();
		QLoader.OnTextureLoadedDelegate done = (item, texture) => loaded.Add(Path.GetFileName(item.filePath) + " " + texture.width);
		// A separate queue is used and QLoader.Instance is put back in finally, so later tests see
		// the same shared instance.
		QLoader kept = QLoader.Instance;
		var queue = new QLoader();
		try
		{
			// Unloaded before its data arrives; the next item is asked at once.
			queue.Load(sky, done);
			queue.Unload(sky);
			queue.Load(sea, done);
			Wait(() => loaded.Count == 1);
			// Unloaded after its data arrived, with the next item waiting.
			queue.Load(sky, done);
			queue.Load(sea, done);
			// One frame lets Sky's data arrive before it is unloaded.
			EngineHost.Step();
			queue.Unload(sky);
			Wait(() => loaded.Count == 2);
			EngineHost.Run(0.1f);
			// Sky never reports, and Sea reports once for each Load.
			Assert.Equal(new[] { "Sea 32", "Sea 32" }, loaded.ToArray());
		}
		finally
		{
			QLoader.Instance = kept;
		}
	}

	[Fact]
	public void ATextureLoadedForNoCallbackIsFreed()
	{
		Put("Sky.pvr", Pvr(64));
		string path = Path.Combine(Folder, "Sky");
		var manager = TextureManager.Instance;
		var texture = new Texture2D(32, 32);

		manager.GetTexture(path, 32, null);
		// The result is fed by hand; with no callback waiting, the texture is expected to be
		// destroyed at once.
		manager.OnTextureLoaded(new TextureLoadItem(path, 32), texture);

		Assert.False(texture);
		// Lets the plug-in's own read of Sky finish inside this test.
		EngineHost.Run(0.1f);
	}

	[Fact]
	public void BundleAndResourcesLoadersCountReferences()
	{
		Put("Rock.unity3d", Bundle("Rock.obj", Obj(3)));
		string bundle = Path.Combine(Folder, "Rock.unity3d");
		Mesh first = null;
		Mesh second = null;
		AssetBundleLoader.LoadAsset<Mesh>(bundle, "Rock", mesh => first = mesh);
		// The second load of the same asset is expected to get the same Mesh and add a reference,
		// so two unloads are needed.
		AssetBundleLoader.LoadAsset<Mesh>(bundle, "Rock", mesh => second = mesh);
		Wait(() => first != null && second != null);

		Assert.Same(first, second);
		AssetBundleLoader.UnloadAsset(first);
		Assert.True(first);
		AssetBundleLoader.UnloadAsset(second);
		Assert.False(first);

		var star = UnityResourcesLoader.Load("Textures/Stars/Main/0");
		UnityEngine.Object later = null;
		// Load and LoadAsync of one path count as two references to the same asset.
		UnityResourcesLoader.LoadAsync("Textures/Stars/Main/0", asset => later = asset);
		Wait(() => later != null);
		Assert.Same(star, later);
		UnityResourcesLoader.Unload(star);
		Assert.Same(star, Resources.Load("Textures/Stars/Main/0"));
		// At the last reference the asset is unloaded: the next load reads the file anew.
		UnityResourcesLoader.Unload(star);
		Assert.NotSame(star, Resources.Load("Textures/Stars/Main/0"));
	}

	[Fact]
	public void TextureProviderAndTheOlderLoadersReadTheirFiles()
	{
		Put("Moon.png", new Texture2D(8, 8).EncodeToPNG());
		Put("Moon.unity3d", Bundle("Moon.png", new Texture2D(4, 4).EncodeToPNG()));
		Put("Rock.unity3d", Bundle("Rock.obj", Obj(3)));
		Texture2D file = null;
		Texture2D fromBundle = null;
		AssetBundle rocks = null;

		Texture2D stars = TextureProvider.Instance().GetMipMapedTexture("Textures/Stars/Main/");
		TextureLoader.LoadTexture(Path.Combine(Folder, "Moon.png"), texture => file = texture);
		TextureLoader.LoadTextureFromBundle(Path.Combine(Folder, "Moon.unity3d"), "Moon", (texture, bundle) => fromBundle = texture);
		// LoadManager hands back the whole bundle, from which the asset is read by name.
		LoadManager.LoadAsset(Path.Combine(Folder, "Rock.unity3d"), bundle => rocks = bundle);
		Wait(() => file != null && fromBundle != null && rocks != null);

		// The stars' mip chain is built from their parts 0 (1x1) and 1 (2x2).
		Assert.Equal(2, stars.width);
		// GetPixels(1) reads mip level 1; a 2x2 texture's next level is 1x1, a single pixel.
		Assert.Single(stars.GetPixels(1));
		Assert.Equal(8, file.width);
		Assert.Equal(4, fromBundle.width);
		Assert.Equal(3, ((Mesh)rocks.LoadAsset("Rock")).vertexCount);
	}
}
