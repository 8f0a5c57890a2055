// The main screen's jobs, through InterfaceScript as the start joins it: the boot scene with
// RunApplication loads the scene "Main", and the start's own commands tap, press keys and rotate.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Evrerel;
using Evrerel.Interface;
using Evrerel.Interface.Menu;
using UnityEngine;
using Xunit;
using static AppProcess;

public class MainScreenTests : IClassFixture<ServerStandIn>, IDisposable
{
	/// <summary>
	/// One ServerStandIn is shared by every test in this class through the xUnit class fixture, so
	/// the constructor empties its content folder rather than relying on a new server.
	/// </summary>
	private readonly ServerStandIn server;
	/// <summary>
	/// Collects everything the app prints to the console. Tests assert on lines such as "Ads: load
	/// interstitial", and Until shows the whole log when it fails.
	/// </summary>
	private readonly StringWriter log = new StringWriter();
	/// <summary>
	/// Field initializers run before the constructor body, so this holds the real console writer
	/// from before SetOut redirects it; Dispose puts it back.
	/// </summary>
	private readonly TextWriter console = Console.Out;
	/// <summary>
	/// Packs width, height and dpi into one vector so Dispose can restore the screen after a
	/// "rotate" command has swapped its sides.
	/// </summary>
	private readonly Vector3 screen = new Vector3(Screen.width, Screen.height, Screen.dpi);

	public MainScreenTests(ServerStandIn server)
	{
		this.server = server;
		EngineHost.Reset();
		// Each test starts with new, empty data folders, so a download that the last test left in
		// flight lands in the last test's folders.
		foreach (string field in new[] { "runPath", "persistentPath", "cachePath" })
		{
			// The fields are looked up by name through reflection; if one is renamed, GetField
			// returns null and this line throws a NullReferenceException.
			typeof(Application).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}
		typeof(Utils).GetField("persistentDataPathAndroid", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		// Only files are deleted and the folders stay, so nothing served by an earlier test, such
		// as a cached config, is still answered.
		foreach (string file in Directory.GetFiles(server.Content, "*", SearchOption.AllDirectories))
		{
			File.Delete(file);
		}
		// From here until Dispose, console output goes into log.
		Console.SetOut(log);
	}

	public void Dispose()
	{
		Console.SetOut(console);
		// The width and height were stored as floats and are cast back to int; z carries the dpi.
		EngineHost.SetScreen((int)screen.x, (int)screen.y, screen.z);
		EngineHost.Reset();
	}

	private void Serve(string host, string path, string text)
	{
		server.Serve(host, path, Encoding.UTF8.GetBytes(text));
	}

	// Runs frames until the downloads from the server stand-in have done what is awaited.
	private void Until(Func<bool> done)
	{
		Stopwatch clock = Stopwatch.StartNew();
		// Polls done after each engine step, with a 5 ms sleep so the download threads can
		// progress, and gives up after 20 seconds of wall-clock time.
		while (!done() && clock.Elapsed.TotalSeconds < 20)
		{
			EngineHost.Step();
			Thread.Sleep(5);
		}
		// done is checked one more time, so a wait that ran out fails with the captured log as its
		// message.
		Assert.True(done(), log.ToString());
	}

	private static T Part<T>(string name) where T : Component
	{
		// Transform.Find with a plain name only looks at direct children of the InterfaceScript
		// object; a missing part makes GetComponent throw a NullReferenceException.
		return UnityEngine.Object.FindObjectOfType<InterfaceScript>().transform.Find(name).GetComponent<T>();
	}

	private static string Text(string name)
	{
		return Part<SpriteText>(name).Text;
	}

	private static CameraFadeScript Fade
	{
		get { return UnityEngine.Object.FindObjectOfType<CameraFadeScript>(); }
	}

	[Fact]
	public void TheSplashFadesOutAndTheFirstObjectShows()
	{
		Program.Boot();
		// Half a second into the boot, the logo is partway through its fade; four seconds in, the
		// splash is gone and the first object shows.
		EngineHost.Run(0.5f);
		LoadingCamera splash = UnityEngine.Object.FindObjectOfType<LoadingCamera>();
		Assert.InRange(splash.logo.alpha, 0.1f, 0.99f);
		EngineHost.Run(3.5f);
		Assert.False(splash.gameObject.activeSelf);
		Assert.False(Fade.enabled);
		Assert.Equal("Sputnik 1", Text("Title"));
		Assert.Equal("Mission type: Artificial satellite", Text("Type"));
		Assert.Equal("Launch date: October 4, 1957", Text("Launch"));
	}

	[Fact]
	public void NextAndPreviousStepBehindTheFadeWrapAroundAndOfferAnAdEveryFifth()
	{
		Launch();
		// Stepping back from the first object wraps to the last one. The title only changes after
		// the fade has run, which is why it still reads Sputnik 1 here.
		Do("tap PrevButton");
		Assert.True(Fade.enabled);
		Assert.Equal("Sputnik 1", Text("Title"));
		EngineHost.Run(1);
		Assert.Equal("Curiosity", Text("Title"));
		Assert.Contains("Ads: load interstitial", log.ToString());
		Do("tap NextButton");
		EngineHost.Run(1);
		Assert.Equal("Sputnik 1", Text("Title"));
		// The log is cleared so that the check below only sees output from the third change.
		log.GetStringBuilder().Clear();
		Do("tap NextButton");
		EngineHost.Run(1);
		Assert.Equal("Vostok 1", Text("Title"));
		Assert.DoesNotContain("Ads: load interstitial", log.ToString());
		Assert.False(Fade.enabled);
	}

	[Fact]
	public void CompanionButtonsFollowTheConfigAndOpenTheAppOrItsMarketPage()
	{
		// The config only sets show flags. Which button appears also depends on the current
		// object: StarWalk shows for Sputnik 1 and SolarWalk for Apollo 11.
		Serve("config.example", "space-museum/AndroidConfig", "{\"SolarWalk\": {\"show\": true, \"free\": true}, \"StarWalk\": {\"show\": true, \"free\": false}}");
		Launch();
		Until(() => Part<Button>("StarWalk").gameObject.activeSelf);
		Assert.False(Part<Button>("SolarWalk").gameObject.activeSelf);
		Do("tap StarWalk");
		Assert.StartsWith("market://details?id=" + AppIds.AppIdByName("StarWalk2") + "&", Application.OpenedURLs.Last());
		// With this variable naming the app as installed, the same tap opens the app's own link
		// instead of the market page. The variable is cleared straight away so later tests don't
		// see it.
		Environment.SetEnvironmentVariable("STUB_INSTALLED_PACKAGES", AppIds.AppIdByName("StarWalk2"));
		Do("tap StarWalk");
		Environment.SetEnvironmentVariable("STUB_INSTALLED_PACKAGES", null);
		Assert.Equal("starwalk2://select/sputnik-1", Application.OpenedURLs.Last());

		// The next start finds no config on the server and applies the one it cached.
		File.Delete(Path.Combine(server.Content, "config.example", "space-museum", "AndroidConfig"));
		Launch();
		// Launch returns without waiting for any download, so the button being active already
		// shows that the cached config was applied at start.
		Assert.True(Part<Button>("StarWalk").gameObject.activeSelf);
		// Two steps forward: Sputnik 1, then Vostok 1, then Apollo 11.
		for (int i = 0; i < 2; i++)
		{
			Do("tap NextButton");
			EngineHost.Run(1);
		}
		Assert.Equal("Apollo 11", Text("Title"));
		Assert.False(Part<Button>("StarWalk").gameObject.activeSelf);
		Assert.True(Part<Button>("SolarWalk").gameObject.activeSelf);
	}

	[Fact]
	public void TheRatingPromptOrAServerNoticeShowAtLaunchAsTheirRulesSay()
	{
		Serve("couchdb.example", "evrerel-rate/rate-rules-space-museum-google",
			"{\"Update\": {\"whereToShow\": [\"launch\"], \"conditions\": [{\"IsNewVersion\": 1}]}," +
			" \"Like\": {\"whereToShow\": [\"launch\"], \"conditions\": [{\"OpenContentCount\": 1}]}, \"filtering\": true}");
		Serve("couchdb.example", "evrerel-notifications/active-message-space-museum-google", "{\"current_ids\": [\"n1\"]}");
		Serve("couchdb.example", "evrerel-notifications/n1", "{\"_id\": \"n1\", \"title\": \"News\", \"appear_after\": [\"launch\"]," +
			" \"ok_button\": {\"title\": \"OK\", \"action\": \"http://museum.example/news\", \"check\": null}, \"cancel_button\": {\"title\": \"Cancel\"}}");
		Launch();
		// The first start has no rules or notices yet, so nothing shows; the wait below lasts
		// until both downloads have been saved.
		Assert.False(AlertManager.Instance.IsAnyOpened);
		Until(() => File.Exists(Path.Combine(Application.persistentDataPath, "RateRules.json.etag"))
			&& File.Exists(Path.Combine(Application.temporaryCachePath, "notifications.json")));

		Launch();
		Assert.True(AlertManager.Instance.RateView.IsOpened);
		Do("tap Star2");
		Do("tap ButtonOk");
		Assert.Contains("Share: email to support@support.example, subject \"Museum: my rating 2/5\"", log.ToString());

		Launch();
		Assert.True(AlertManager.Instance.OkCancel.IsOpened);
		Assert.Equal("News", AlertManager.Instance.OkCancel.Title);
		// While the notice shows, another alert is refused and the notice keeps its text and answer.
		Assert.False(AlertManager.Instance.ShowAlertOkCancel("Other", "Later"));
		Assert.Equal("News", AlertManager.Instance.OkCancel.Title);
		Do("tap ButtonOk");
		Assert.Equal("http://museum.example/news", Application.OpenedURLs.Last());

		// Removing the saved rating state makes the prompt show again, and this time five stars
		// lead to the store page.
		File.Delete(Path.Combine(Application.persistentDataPath, "RateState.json"));
		Launch();
		Do("tap Star5");
		Do("tap ButtonOk");
		Assert.Equal("market://details?id=" + Versions.BundleId, Application.OpenedURLs.Last());

		// A scene with an alert's prefab unassigned still answers whether an alert shows.
		New();
		Program.Boot();
		// Replaces the normal "Main" builder with one that builds the scene and then clears the
		// alert manager's private OK prefab.
		EngineHost.RegisterScene("Main", () =>
		{
			MainScene.Build();
			Ui.Set(UnityEngine.Object.FindObjectOfType<AlertManager>(), "_okPrefab", null);
		});
		EngineHost.Run(4);
		Assert.Null(AlertManager.Instance.Ok);
		Assert.False(AlertManager.Instance.IsAnyOpened);
		Assert.False(AlertManager.Instance.IsAnyAnimating);

		// After a rating the prompt comes back once content has been opened often enough, over
		// more than one start.
		Launch();
		Assert.False(AlertManager.Instance.IsAnyOpened);
		AlertManager.Instance.RateCenter.ShowContent();
		AlertManager.Instance.RateCenter.ShowContent();
		Launch();
		Assert.True(AlertManager.Instance.RateView.IsOpened);
	}

	[Fact]
	public void BackAndTheViewerCloseTheMenuBackQuitsAtTheRootAndRotateLaysOut()
	{
		Launch();
		float width = Part<SpriteText>("Title").get_size(false).x;
		Do("rotate");
		// Rotating swaps the sides of the screen, so after the rotation the title grows by the new
		// width minus the new height.
		Assert.Equal(width + Screen.width - Screen.height, Part<SpriteText>("Title").get_size(false).x, 3);

		NewMenuView menu = null;
		// The menu is closed two ways: by the back key and by a tap near the right edge of the
		// screen.
		foreach (string close in new[] { "key escape", "tap " + (Screen.width - 60) + " 300" })
		{
			Do("tap MenuButton");
			EngineHost.Run(1);
			menu = UnityEngine.Object.FindObjectOfType<NewMenuView>();
			Assert.True(menu.IsOpened);
			Do(close);
			EngineHost.Run(1);
			Assert.True(menu.IsClosed);
		}
		Assert.False(Application.HasQuit);
		// With no menu open, the back key quits the app.
		Do("key escape");
		Assert.True(Application.HasQuit);
	}

	[Fact]
	public void PushRegistersAndAnalyticsPrintAtStart()
	{
		Launch();
		Assert.Equal("NotificationScript", NotificationScript.Instance.name);
		string printed = log.ToString();
		Assert.Contains("Push: register for push notifications", printed);
		Assert.Contains("Push: registration failed", printed);
		Assert.Contains("Flurry: start session", printed);
		Assert.Contains("Flurry: event ObjectChanged", printed);
	}
}
