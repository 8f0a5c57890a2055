// The store panel of the library, opened by a caller's scene and driven by taps as a user would:
// the catalogue, billing (the stand-in answers unpaid), the prefs update and bought content from the
// server stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Evrerel.Interface;
using UnityEngine;
using Xunit;

public class StoreTests : IDisposable
{
	private readonly ServerStandIn server = new ServerStandIn();
	private readonly PanelManager panels;
	private readonly List<string> purchases = new List<string>();
	private readonly List<string> opened = new List<string>();
	/// <summary>
	/// This stays null until billing reports restored items.
	/// </summary>
	private string[] restored;

	public StoreTests()
	{
		// The caller is the app's scene, as the start builds it.
		AppProcess.Launch();
		// The billing plug-in answers to an object the app keeps for its whole run; Reset destroys it.
		if (Billing.Instance != null && GameObject.Find("BillingGameObject") == null)
		{
			// The object is made only when a billing instance exists and its object is gone.
			new GameObject("BillingGameObject").AddComponent<BillingHandler>();
		}
		panels = GameObject.Find("PanelManager").GetComponent<PanelManager>();

		// StoreKey is a delegate, set before the store opens.
		StoreProvider.StoreKey = () => "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
		panels.RegisterPanel<StoreView>("Store/StoreView");
		panels.Open<StoreView>();
		EngineHost.Run(1);
		Billing.Instance.onPurchaseResult += OnPurchase;
		Billing.Instance.onRestoredItems += OnRestore;
		StoreProvider.Instance.OnItemOpen += opened.Add;
	}

	public void Dispose()
	{
		// Billing.Instance can outlive a test, so its handlers are removed here, or later tests
		// would write into this instance's lists.
		Billing.Instance.onPurchaseResult -= OnPurchase;
		Billing.Instance.onRestoredItems -= OnRestore;
		StoreProvider.Instance.OnItemOpen -= opened.Add;
		panels.CloseAll();
		EngineHost.Run(1);
		EngineHost.Reset();
		server.Dispose();
	}

	private void OnPurchase(string id, Billing.PurchaseResult result)
	{
		purchases.Add(id + " " + result);
	}

	private void OnRestore(string[] ids)
	{
		restored = ids;
	}

	private StoreView Store
	{
		// The panel is looked up on every use, since a test may reopen it.
		get { return panels.GetPanel<StoreView>(); }
	}

	// The active object of that name in the store.
	private T Find<T>(string name) where T : Component
	{
		// First throws when no active object has that name.
		return Store.GetComponentsInChildren<Transform>().First(t => t.name == name).GetComponent<T>();
	}

	private static StoreEntry Entry(string inappID)
	{
		return StoreProvider.Instance.GetStoreEntryByInAppID(inappID);
	}

	// The texts of the active objects of that name, top to bottom.
	private static string[] Texts(string name)
	{
		return EngineHost.SceneObjects().Where(go => go.name == name && go.activeInHierarchy)
			.Select(go => go.GetComponent<SpriteText>()).OrderByDescending(t => t.get_position().y).Select(t => t.Text).ToArray();
	}

	private static void Tap(Control control)
	{
		Vector2 point = Ui.At(control);
		EngineHost.TouchDown(point.x, point.y);
		EngineHost.TouchUp(point.x, point.y);
		// Half a second of frames after each tap lets the store's response show.
		EngineHost.Run(0.5f);
	}

	private void Tap(string name)
	{
		Tap(Find<Control>(name));
	}

	private static void Key(KeyCode key)
	{
		EngineHost.KeyDown(key);
		EngineHost.KeyUp(key);
		EngineHost.Run(0.5f);
	}

	// Frames until the work of other threads (downloads, extraction) shows.
	private static void RunUntil(Func<bool> done)
	{
		// At most 500 steps of about 10 milliseconds, about five seconds, before the final check.
		for (int i = 0; i < 500 && !done(); i++)
		{
			Thread.Sleep(10);
			EngineHost.Step();
		}
		// Checked again so that a wait that runs out fails the test.
		Assert.True(done());
	}

	private static StoreItem Row(string title)
	{
		// Gives null when no active row has that title.
		return EngineHost.SceneObjects()
			.Where(go => go.name == "StoreItemTitle" && go.activeInHierarchy && go.GetComponent<SpriteText>().Text == title)
			.Select(go => go.GetComponentInParent<StoreItem>()).FirstOrDefault();
	}

	private static string ServedFile(string path)
	{
		return Path.Combine(Application.dataPath, "..", "stubs", "Server", "content", path);
	}

	[Fact]
	public void OpensWithTabsItemsPricesBannerBubblesAndSale()
	{
		Assert.Equal(new[] { "Missions", "Sky" }, Texts("title"));
		Assert.Equal(new[] { "Apollo", "Deep space probes", "Voyager", "Pioneer", "Hubble", "Cassini", "Rosetta" }, Texts("StoreItemTitle"));
		Assert.Equal("$0.99", Find<StoreActionButton>("storemenuButton_voyager").Text);
		Assert.Equal("New", Row("Hubble").GetChild<Bubble>("Border/Band").Text);
		// The banner is on sale: its price crossed out beside the sale price, its art over the whole image.
		StoreItem banner = Row("Apollo");
		Assert.Equal("$1.99", banner.GetChild<CrossedText>("Border/CrossedText").Text);
		Assert.Equal("$0.99", Find<StoreActionButton>("storemenuButton_banner0_apollo").Text);
		Assert.Equal(banner.GetChild<Control>("Border/Image").get_size(false), banner.GetChild<Control>("Border/Image/Banner/Sprite").get_size(false));

		StoreListSimple list = Find<StoreListSimple>("StoreList");
		Vector2 from = Ui.At(list);
		EngineHost.TouchDown(from.x, from.y);
		// Ten moves of 60 pixels drag the list 600 pixels up, and two seconds let it settle; Juno,
		// not shown at first, ends up last.
		for (int step = 1; step <= 10; step++)
		{
			EngineHost.TouchMove(from.x, from.y + step * 60);
		}
		EngineHost.TouchUp(from.x, from.y + 600);
		EngineHost.Run(2);
		Assert.Equal("Juno", Texts("StoreItemTitle").Last());

		Tap("TAB_SKY");
		Assert.Equal(new[] { "Comets", "Comets", "Meteor showers" }, Texts("StoreItemTitle"));
	}

	[Fact]
	public void AnItemTapOpensItsDescriptionAndBackClosesIt()
	{
		Tap(Row("Voyager").GetChild<Control>("Border/StoreItemButton"));
		// A shift of 1 is the description page fully in; 0 is the list again.
		Assert.Equal(1f, Store.Shift);
		Assert.Equal("Voyager", Find<SpriteText>("Title").Text);
		Assert.StartsWith("Two probes that passed Jupiter", Find<SpriteText>("ItemDescription").Text);

		Tap("BackButton");
		Assert.Equal(0f, Store.Shift);
		Assert.False(Find<Control>("StoreDescriptionView(Clone)").GetChild<Control>("DescriptionView").gameObject.activeSelf);
	}

	[Fact]
	public void BuyAsksBillingAndTheUnpaidAnswerLeavesTheItemToBuy()
	{
		Tap("storemenuButton_voyager");

		Assert.Equal(new[] { "store.item3 UserCancelled" }, purchases);
		Assert.Equal(StoreItemState.Stored, Entry("voyager").State);
		Assert.Equal(StoreActionButtonState.Buy, Entry("voyager").ButtonState);
		Assert.Equal("$0.99", Find<StoreActionButton>("storemenuButton_voyager").Text);
	}

	[Fact]
	public void RestoreAsksBillingAndRestoresNothing()
	{
		// The ids cover the items of both tabs.
		string[] ids = { "apollo", "probes", "voyager", "pioneer", "hubble", "cassini", "rosetta", "juno", "meteors" };
		StoreItemState[] before = ids.Select(id => Entry(id).State).ToArray();

		Tap("RestoreButton");

		// The restore answer arrived, yet no entry's state changed.
		Assert.NotNull(restored);
		Assert.Equal(before, ids.Select(id => Entry(id).State).ToArray());
		Assert.Equal("$0.99", Find<StoreActionButton>("storemenuButton_voyager").Text);
	}

	[Fact]
	public void ThePrefsUpdateFromTheServerReplacesTheLocalPrefs()
	{
		string name = "space-museum/" + TuneStore.StorePrefsName;
		string local = Path.Combine(Application.temporaryCachePath, "Store", TuneStore.StorePrefsName);
		byte[] update = File.ReadAllBytes(ServedFile("store.example/" + name));
		string served = Path.Combine(server.Content, "store.example", name);
		server.Serve("store.example", name, update);

		StoreProvider.Instance.UpdateStore();
		// The download runs on another thread, so frames are stepped until the cached copy equals
		// the update.
		RunUntil(() => File.Exists(local) && File.ReadAllBytes(local).SequenceEqual(update));
		Tap("BackButton");
		// Reopened, the store reads the new prefs, which give Voyager the "Hot" bubble.
		panels.Open<StoreView>();
		EngineHost.Run(1);
		Assert.Equal("Hot", Row("Voyager").GetChild<Bubble>("Border/Star").Text);

		// A file on the server no newer than the local copy is not fetched again (If-Modified-Since).
		File.WriteAllBytes(served, File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "Store", TuneStore.StorePrefsName)));
		// A day old, the served file is older than the local copy; after about a second of frames
		// the cache still holds the update.
		File.SetLastWriteTimeUtc(served, DateTime.UtcNow.AddDays(-1));
		StoreProvider.Instance.UpdateStore();
		for (int i = 0; i < 100; i++)
		{
			Thread.Sleep(10);
			EngineHost.Step();
		}
		Assert.Equal(update, File.ReadAllBytes(local));
	}

	[Fact]
	public void BoughtContentDownloadsPausesResumesInstallsOpensAndIsRemoved()
	{
		const string path = "space-museum/store/comets/Android/1/comets.zip";
		byte[] zip = File.ReadAllBytes(ServedFile("cdn.example/" + path));
		string button = "storemenuButton_banner0_comets";
		Tap("TAB_SKY");

		// A slow network first: half the file arrives, then nothing more.
		TcpListener slow = new TcpListener(IPAddress.Loopback, 0);
		slow.Start();
		TcpClient stalled = null;
		// The listener takes one connection, promises the whole length and sends only half the
		// body, so the download stalls at 50%.
		Task.Run(() =>
		{
			stalled = slow.AcceptTcpClient();
			stalled.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + zip.Length + "\r\n\r\n"));
			stalled.GetStream().Write(zip, 0, zip.Length / 2);
		});
		IWebProxy proxy = HttpClient.DefaultProxy;
		// Requests go to the stalling listener until the proxy is set back below.
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)slow.LocalEndpoint).Port);
		// Billing answers paid only for this one tap; the finally makes sure later taps are unpaid
		// again.
		UnityEngine.Java.GooglePlayBilling.TestPaid = true;
		try
		{
			Tap(button);
		}
		finally
		{
			UnityEngine.Java.GooglePlayBilling.TestPaid = false;
		}
		Assert.Equal(new[] { "store.item9 Purchased" }, purchases);
		RunUntil(() => Find<StoreActionButton>(button).Text == "Pause (50%)");
		EngineHost.Run(1);

		// A tap on the running download pauses it and keeps its progress.
		Tap(button);
		Assert.Equal(StoreActionButtonState.Pause, Entry("comets").ButtonState);
		Assert.Equal("Resume (50%)", Find<StoreActionButton>(button).Text);

		HttpClient.DefaultProxy = proxy;
		server.Serve("cdn.example", path, zip);
		Tap(button);
		RunUntil(() => Entry("comets").State == StoreItemState.Installed);
		string folder = Path.Combine(StoreEntry.StorageDir(), "comets");
		// The zip was extracted into the item's own folder under the storage directory.
		Assert.Equal("Halley\nHale-Bopp\nNEOWISE\n", File.ReadAllText(Path.Combine(folder, "comets.txt")));
		EngineHost.Run(1);
		Assert.Equal("Open", Find<StoreActionButton>(button).Text);
		// Opening an installed item raises OnItemOpen with its id.
		Tap(button);
		Assert.Equal(new[] { "comets" }, opened);

		Tap(Row("Comets").GetChild<Control>("Border/StoreItemButton"));
		// The remove button is the description's only TextButton that is not the action button.
		TextButton remove = Find<StoreDescriptionView>("DescriptionView").GetComponentsInChildren<TextButton>().Single(b => !(b is StoreActionButton));
		Tap(remove);
		Assert.False(Directory.Exists(folder));
		// Removed content leaves the item bought but no longer installed, so the action button
		// offers Install.
		Assert.Equal(StoreItemState.StoreItemBought, Entry("comets").State);
		Assert.Equal("Install", Find<StoreActionButton>("ActionButton").Text);
		// The stalled connection and the listener are closed at the end.
		stalled.Dispose();
		slow.Stop();
	}

	[Fact]
	public void ThePanelManagerLetsGoOfTheOrientationWhenDestroyed()
	{
		Orientation orientation = GameObject.Find("Orientation").GetComponent<Orientation>();
		// Destroyed at once, so the orientation's handlers can be read straight after.
		UnityEngine.Object.DestroyImmediate(panels.gameObject);

		// OrientationChanged is private, so it is read by reflection; no handler may still target
		// the destroyed manager.
		var changed = (Action)typeof(Orientation).GetField("OrientationChanged", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(orientation);
		Assert.DoesNotContain(changed.GetInvocationList(), handler => handler.Target == (object)panels);
	}

	[Fact]
	public void TheStoreClosesByItsBackButtonAndByTheBackKey()
	{
		Tap("BackButton");
		Assert.True(Store.IsClosed);
		Assert.False(Store.gameObject.activeSelf);

		panels.Open<StoreView>();
		EngineHost.Run(1);
		Tap(Row("Voyager").GetChild<Control>("Border/StoreItemButton"));
		// With the description open, the first Escape only slides back to the list; the second
		// closes the store, and the app does not quit.
		Key(KeyCode.Escape);
		Assert.Equal(0f, Store.Shift);
		Assert.True(Store.IsOpened);
		Key(KeyCode.Escape);
		Assert.True(Store.IsClosed);
		Assert.False(Application.HasQuit);
	}
}
