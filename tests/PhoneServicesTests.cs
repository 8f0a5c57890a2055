// The phone services through the project's classes and the phone stand-in: permissions, sharing,
// speech, text to speech, location, device facts, links, prefs, notifications, the market, the
// native text field and web view, and the licence check.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Evrerel;
using Evrerel.Interface;
using UnityEngine;
using Xunit;

/// <summary>
/// Every test gets a new instance, so the constructor runs before each test and Dispose after it;
/// the engine state and any variables changed through Set are put back in Dispose.
/// </summary>
public class PhoneServicesTests : IDisposable
{
	/// <summary>
	/// An empty component that only hosts coroutines, since StartCoroutine needs a MonoBehaviour
	/// instance.
	/// </summary>
	private class Runner : MonoBehaviour
	{
	}

	/// <summary>
	/// Holds, by name, the value each changed environment variable had before the test; a null
	/// value means the variable was unset.
	/// </summary>
	private readonly Dictionary<string, string> savedSettings = new Dictionary<string, string>();
	/// <summary>
	/// Collects every onSharingFinished report as "mode result", in the order the shares finish.
	/// </summary>
	private readonly List<string> shared = new List<string>();

	public PhoneServicesTests()
	{
		// Reset and the clearing below must come before Sharing.Instance is read on the subscribe
		// line, so the handler goes on a newly made instance and not on one left from an earlier
		// test.
		EngineHost.Reset();
		// Each test is a new start of the app: the services' singletons lost their objects to Reset.
		typeof(AndroidPermissions).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		// The field names differ between classes ("instance" here, "_instance" in the others); a
		// wrong name makes GetField return null and the constructor throw.
		typeof(Sharing).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(SpeechRecognition).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		// Mode and result are joined through their string forms, so a report reads like "Email
		// Success".
		Sharing.Instance.onSharingFinished += (mode, result) => shared.Add(mode + " " + result);
	}

	public void Dispose()
	{
		foreach (KeyValuePair<string, string> setting in savedSettings)
		{
			// A saved null removes the variable again, because SetEnvironmentVariable with a null
			// value deletes it.
			Environment.SetEnvironmentVariable(setting.Key, setting.Value);
		}
		EngineHost.Reset();
	}

	// Sets a setting of the phone stand-in for this test.
	private void Set(string name, string value)
	{
		// Only the first value is saved, so a test that sets one name twice, as the speech alert
		// and device tests do, still gets the value from before the test back.
		if (!savedSettings.ContainsKey(name))
		{
			savedSettings[name] = Environment.GetEnvironmentVariable(name);
		}
		// A null value unsets the variable, which the speech and location tests use to start with
		// no answer.
		Environment.SetEnvironmentVariable(name, value);
	}

	// What the phone printed while the action ran.
	private static string Printed(Action action)
	{
		// The current writer is kept so the finally block can restore it even when the action
		// throws.
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try
		{
			// If the action throws, the exception passes on after Console is restored and nothing
			// is returned.
			action();
		}
		finally
		{
			Console.SetOut(console);
		}
		return output.ToString();
	}

	private static AndroidJavaObject Intent()
	{
		// The intent is fetched afresh on each call, so the link test sees data that a later
		// setData put on it.
		AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
		return activity.Call<AndroidJavaObject>("getIntent");
	}

	[Fact]
	public void APermissionRequestIsAnsweredOnTheNextFrame()
	{
		List<string> answers = new List<string>();
		// The handler is added before the request so that an answer raised on a later frame is
		// caught.
		AndroidPermissions.Instance.onPermissionResult += (code, result) => answers.Add(code + " " + result);
		Assert.False(AndroidPermissions.Instance.hasPermissions(AndroidPermissions.CAMERA));

		AndroidPermissions.Instance.requestPermissions(AndroidPermissions.CAMERA, AndroidPermissions.RequestCode.CAMERA);
		// The answer does not come inside the request call; the assertion after Step shows it
		// arrives one frame later.
		Assert.Empty(answers);
		EngineHost.Step();

		Assert.Equal(new[] { "CAMERA Granted" }, answers);
		Assert.True(AndroidPermissions.Instance.hasPermissions(AndroidPermissions.CAMERA));
	}

	/// <summary>
	/// Each answer goes straight to PermissionCallback without any request; the third has two
	/// spaces in a row and is still expected to give exactly one callback.
	/// </summary>
	[Theory]
	[InlineData("1 6 1 0", AndroidPermissions.RequestCode.LOCATION_FINE, AndroidPermissions.Result.Granted)]
	[InlineData("1 11 1 2", AndroidPermissions.RequestCode.RECORD_AUDIO, AndroidPermissions.Result.Denied)]
	[InlineData("1 10  1 1", AndroidPermissions.RequestCode.STORAGE, AndroidPermissions.Result.UserCancelled)]
	public void ThePermissionAnswerIsReadAsCountedSections(string answer, AndroidPermissions.RequestCode code, AndroidPermissions.Result result)
	{
		List<string> answers = new List<string>();
		AndroidPermissions.Instance.onPermissionResult += (c, r) => answers.Add(c + " " + r);

		// SendMessage calls the method synchronously, so the answer is in the list without
		// stepping a frame.
		GameObject.Find("PermissionGameObject").SendMessage("PermissionCallback", answer);

		Assert.Equal(new[] { code + " " + result }, answers);
	}

	[Fact]
	public void ASocialShareReportsWhetherThePhoneHasTheApp()
	{
		// Only one social app's package is listed, so the second social share is expected to
		// report Error while the first one and the email share report Success.
		Set("STUB_INSTALLED_PACKAGES", "com.twitter.android");

		Sharing.Instance.ShareTwitter("PROMO_twitter".Localize("store"), null, "text/plain");
		Sharing.Instance.ShareFacebook("PROMO_facebook".Localize("store"), null, "text/plain");
		Sharing.Instance.ShareEmail(Device.GetDeviceDescription(), null, "Support", "support@company.example");
		// Opening the rate page adds no sharing report (three reports for four calls) and opens a
		// market details URL instead.
		Sharing.OpenRateApp(Versions.BundleId);

		Assert.Equal(new[] { "Twitter Success", "Facebook Error", "Email Success" }, shared);
		Assert.Equal(new[] { "market://details?id=" + Versions.BundleId }, Application.OpenedURLs);
	}

	[Fact]
	public void ShareActivityOpensThePanelOnceStorageIsAllowed()
	{
		// The activity share first needs storage permission; the test expects it granted within
		// the two frames run next.
		Sharing.Instance.ShareActivity("Look at the sky", "Museum", null);
		EngineHost.Run(2 * EngineHost.FrameTime);
		// With storage already held, this second share is expected to finish within a single
		// frame.
		Sharing.ShowShareOtherDialog("Look again", null, "text/plain");
		EngineHost.Step();

		Assert.True(AndroidPermissions.Instance.hasPermissions(AndroidPermissions.STORAGE));
		Assert.Equal(new[] { "Activity Success", "Activity Success" }, shared);
	}

	[Fact]
	public void AScreenshotIsCapturedThenSharedAndSavedToTheGallery()
	{
		Set("STUB_INSTALLED_PACKAGES", "com.instagram.android");
		string screenshot = Path.Combine(Application.persistentDataPath, "screenshot.png");
		// Removes any screenshot left from an earlier run so the file shared comes from this
		// capture; File.Delete does not throw on a missing file.
		File.Delete(screenshot);
		Runner runner = new GameObject("Runner").AddComponent<Runner>();

		runner.StartCoroutine(Sharing.CaptureScreenshot());
		// The action is expected to run only once the capture ends, within the 0.1 s run below.
		runner.StartCoroutine(Sharing.actionWithScreenshot(() =>
		{
			Sharing.Instance.ShareInstagram(null, screenshot);
			Sharing.Instance.SaveToGallery("Capture", "The main screen", "Museum", screenshot);
		}, null));
		EngineHost.Run(0.1f);

		Assert.Equal(new[] { "Instagram Success", "Gallery Success" }, shared);
		// Album "Museum" and title "Capture" are expected to give Pictures/Museum/Capture.png
		// under the persistent data path.
		Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Pictures", "Museum", "Capture.png")));

		// A capture given a file name writes that file.
		string named = Path.Combine(Application.temporaryCachePath, "named.png");
		runner.StartCoroutine(Sharing.CaptureScreenshot(null, null, named));
		EngineHost.Run(0.1f);
		Assert.True(File.Exists(named));
	}

	[Fact]
	public void SpeechIsRecognisedWordByWordUntilStopped()
	{
		Set("STUB_SPEECH", "hello moon");
		SpeechRecognition speech = SpeechRecognition.Instance;
		List<string> heard = new List<string>();
		speech.onSpeechRecognitionPermission += granted => heard.Add("allowed " + granted);
		speech.onSpeechRecognitionPartialResult += words => heard.Add("partial " + string.Join("|", words));
		speech.onSpeechRecognitionResult += words => heard.Add("result " + string.Join("|", words));

		speech.RequestAuthorization();
		EngineHost.Step();
		Assert.True(speech.isAvailable());
		// Trace: the first Start yields "partial hello", "partial hello moon" and "result hello
		// moon" within 0.1 s; the second gives one partial in one frame, and Stop then ends it
		// with "result hello", the words heard so far.
		speech.Start("en-US");
		EngineHost.Run(0.1f);
		speech.Start("en-US");
		EngineHost.Step();
		speech.Stop();
		EngineHost.Run(0.1f);

		Assert.Equal(new[] { "allowed True", "partial hello", "partial hello moon", "result hello moon", "partial hello", "result hello" }, heard);
	}

	[Fact]
	public void TheSpeechAlertShowsTheRecognitionStates()
	{
		// With no words set, recognition is expected to raise its error, which the handlers below
		// turn into the Error state.
		Set("STUB_SPEECH", null);
		SpeechRecognitionAlert.SpeechAlertState state = SpeechRecognitionAlert.SpeechAlertState.Listen;
		SpeechRecognition speech = SpeechRecognition.Instance;
		speech.onSpeechRecognitionPartialResult += words => state = SpeechRecognitionAlert.SpeechAlertState.Process;
		speech.onSpeechRecognitionResult += words => state = SpeechRecognitionAlert.SpeechAlertState.Finishing;
		speech.onSpeechRecognitionError += (code, message) => state = SpeechRecognitionAlert.SpeechAlertState.Error;
		SpeechRecognitionAlert alert = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Interface/SpeechRecognitionAlert")).GetComponent<SpeechRecognitionAlert>();
		// The alert reads its state from the local that the speech handlers set, so each frame's
		// text follows the latest event.
		alert.stateDelegate = who => state;
		List<string> closedBy = new List<string>();
		alert.OnAlert = closedBy.Add;
		// Shows the alert as its text plus markers for a visible OK button and voice image, so one
		// string covers all three.
		Func<string> shown = () => alert.Text + (alert.buttonOk.gameObject.activeSelf ? " [OK]" : "") + (alert.voiceImage.gameObject.activeSelf ? " [voice]" : "");
		// Steps first so pending speech events update the state, then lays the alert out for that
		// state before reading it.
		Func<string> frame = () =>
		{
			EngineHost.Step();
			alert.Layout();
			return shown();
		};

		alert.Open();
		speech.Start("en-US");
		Assert.Equal("Listening\u2026 [voice]", shown());
		Assert.Equal("Didn't catch that. Try again [OK]", frame());
		Set("STUB_SPEECH", "moon");
		speech.Start("en-US");
		Assert.Equal("Processing\u2026 [voice]", frame());
		frame();
		// Within half a second after the final result the alert is expected to close itself and
		// report "OK" to OnAlert.
		EngineHost.Run(0.5f);

		Assert.Equal(new[] { "OK" }, closedBy);
		Assert.True(alert.IsClosed);
	}

	[Fact]
	public void TextToSpeechSpeaksWithItsSettings()
	{
		TextToSpeech speech = TextToSpeech.Instance;
		speech.SpeechRate = 1.5f;
		speech.Pitch = 0.75f;
		speech.Volume = 0.5f;

		string said = Printed(() => speech.Speak("Hello moon", "en-US"));

		Assert.True(speech.IsAvailable());
		// Rate, pitch and volume are expected to keep their set values after speaking.
		Assert.Equal(new[] { 1.5f, 0.75f, 0.5f }, new[] { speech.SpeechRate, speech.Pitch, speech.Volume });
		Assert.Contains("says \"Hello moon\"", said);
	}

	[Fact]
	public void TheLocationComesFromThePhonesProviderOnceAllowed()
	{
		Set("STUB_LOCATION", null);
		LocationManager locations = LocationManager.Instance;
		List<string> events = new List<string>();
		locations.Error += message => events.Add(message);
		locations.Current += location => events.Add(location.ToString(true));
		// The manager is updated by hand here, so every frame is followed by a direct Update call.
		Action pump = () =>
		{
			EngineHost.Step();
			locations.Update();
		};

		// Asked before any permission, so the first event is the not-allowed error.
		locations.UpdateLocation();
		locations.RequestPermission();
		pump();
		locations.UpdateLocation();
		// With no location set, this many frames are expected to exceed the manager's wait and
		// give the time-out error.
		for (int i = 0; i < 3660; i++)
		{
			pump();
		}
		Set("STUB_LOCATION", "55.7558,-37.6173");
		pump();

		// Worked: 0.7558° × 60 = 45.348', 0.348' × 60 ≈ 20.9'', shown as 20, so seconds are cut,
		// not rounded; the negative -37.6173 becomes 37° 37' 02''W.
		Assert.Equal(new[] { "User not allowed location service", "Can't initialize location: time out", "55° 45' 20''N 37° 37' 02''W" }, events);
		// One degree of the first coordinate is expected to be 6356752.3141 × π/180 ≈ 110946.26 m;
		// the next line expects 179 and -179 to be 2 degrees apart, about 222638.98 m, not 358.
		Assert.Equal(6356752.3141 * Math.PI / 180, Location.Distance(new Location(0, 0, 0), new Location(1, 0, 0)), 3);
		Assert.Equal(2 * 6378137 * Math.PI / 180, new Location(0, 179, 0).Distance(new Location(0, -179, 0)), 3);
	}

	[Fact]
	public void TheDeviceIsDescribedFromThePhone()
	{
		Set("STUB_LANGUAGE", "en");
		Set("STUB_COUNTRY", "US");
		// The count is taken first, so the check is that Feedback vibrates exactly once.
		int vibrations = Handheld.vibrations;

		Assert.Equal(SystemInfo.deviceModel, Device.Model);
		Assert.Equal("Android", Device.PlatformName);
		Assert.Equal(Screen.dpi, Device.dpi);
		Assert.False(Device.IsTablet);
		Assert.Equal(100, Device.Quality);
		// Read again after the country changes, so the value is expected not to be cached: US
		// gives 12-hour, GB does not.
		Assert.True(Device.Is12HourFormat);
		Set("STUB_COUNTRY", "GB");
		Assert.False(Device.Is12HourFormat);
		Assert.Contains("Model: " + SystemInfo.deviceModel + "\n", Device.GetDeviceDescription());
		FeedbackEngine.Feedback();
		Assert.Equal(vibrations + 1, Handheld.vibrations);
	}

	[Fact]
	public void TheLinkThatOpenedTheAppIsReportedOnce()
	{
		Intent().Call<AndroidJavaObject>("setData", "museum://select/apollo-11");
		List<string> links = new List<string>();
		OpenURLManager.Instance.OpenedByURL += links.Add;
		EngineHost.Step();
		// Two frames pass, yet the link is expected to be reported once.
		EngineHost.Step();
		Intent().Call<AndroidJavaObject>("setData", "museum://select/vostok-1");
		// The pause and resume are what make the new link get read.
		EngineHost.ApplicationPause(true);
		EngineHost.ApplicationPause(false);
		EngineHost.Step();

		Assert.Equal(new[] { "museum://select/apollo-11", "museum://select/vostok-1" }, links);
		// The intent's data is expected to be cleared after a link is reported, which keeps it
		// from being reported again.
		Assert.Null(Intent().Call<string>("getDataString"));
		Assert.True(OpenURLManager.Instance.CanOpenURL("museum"));
	}

	[Fact]
	public void CloudValuesAreKeptInThePrefs()
	{
		CloudManager cloud = CloudManager.Instance;
		// 0.1 + 0.2 is 0.30000000000000004 in doubles, not 0.3, so the exact equality shows no
		// precision is lost.
		cloud.WriteDoubleValue("phone.double", 0.1 + 0.2);
		cloud.WriteIntegerValue("phone.int", 7);
		cloud.WriteStringValue("phone.text", "seven");

		Assert.Equal(0.1 + 0.2, cloud.ReadLocalKeyDoubleValue("phone.double", 0));
		Assert.Equal(0.1 + 0.2, cloud.ReadCloudKeyDoubleValue("phone.double", 0));
		Assert.Equal(-1.5, cloud.ReadLocalKeyDoubleValue("phone.none", -1.5));
		Assert.Equal(7, cloud.ReadLocalKeyIntegerValue("phone.int", 0));
		// Unlike the double and string values, the integer is expected to be missing from the
		// cloud reading, which returns the default 0.
		Assert.Equal(0, cloud.ReadCloudKeyIntegerValue("phone.int", 0));
		Assert.Equal("seven", cloud.ReadLocalKeyStringValue("phone.text", null));
		Assert.Equal("seven", cloud.ReadCloudKeyStringValue("phone.text", ""));
	}

	[Fact]
	public void NotificationScriptRaisesThePhonesEvents()
	{
		NotificationScript notifications = NotificationScript.Instance;
		List<string> events = new List<string>();
		notifications.OnRegisterNotificationStateChanded += () => events.Add("registered " + notifications.IsRegisterNotifications);
		notifications.Receive += (sender, e) => events.Add("received " + e.dict["id"]);
		notifications.Shortcut += type => events.Add("shortcut " + type);

		EngineHost.Step();
		notifications.gameObject.SendMessage("LocalPushAccepted", "{\"id\": \"apollo-11\"}");
		notifications.gameObject.SendMessage("ShortcutCallAccepted", "{\"type\": \"search\"}");

		Assert.Equal(new[] { "registered False", "received apollo-11", "shortcut search" }, events);
	}

	[Fact]
	public void TheMarketOpensStorePagesAndFindsInstalledApps()
	{
		// The bundle id is listed in upper case, so the lookups below are expected to ignore case.
		Set("STUB_INSTALLED_PACKAGES", "com.example.other," + Versions.BundleId.ToUpperInvariant() + "," + Evrerel.AppIds.AppIdByName("StarWalk2"));

		Market.OpenMarket(Versions.BundleId);
		// The placeholder is expected to become a publisher search on the market; plain http and
		// https links open unchanged.
		Market.OpenMarket("%EVREREL_APPS%", true, "menu", "museum");
		Market.OpenMarket("http://example.com/apps");
		Market.OpenMarket("https://example.com/apps");

		Assert.Equal(new[] { "market://details?id=" + Versions.BundleId, "market://search?q=pub:Evrerel%20Technology", "http://example.com/apps", "https://example.com/apps" }, Application.OpenedURLs);
		Assert.True(Market.IsAppInstalledByID(Versions.BundleId));
		Assert.False(Market.IsAppInstalledByID("com.example.missing"));
		Assert.True(Market.IsAppInstalled("%BUNDLE_ID%"));
		// An id that no known app has is not looked for.
		Assert.False(Market.IsAppInstalled("com.example.other"));
		// The fast lookup keeps the known apps of the installed ones.
		Market.PrepareInstalledItems();
		// PrepareInstalledItems fills the set that the fast lookup reads, so it has to run first.
		Assert.True(Market.IsAppInstalledByIDFast(Evrerel.AppIds.AppIdByName("StarWalk2")));
	}

	[Fact]
	public void EditTextHearsTheNativeFieldsChanges()
	{
		Dispatcher.EnsureDispatcher();
		EditText field = new GameObject("EditField").AddComponent<EditText>();
		List<string> changes = new List<string>();
		field.OnTextChanged = (who, text) => changes.Add(text);

		field.SetText("moon");
		EngineHost.Step();
		// Backspace is held over frames, yet only one letter is expected to go.
		EngineHost.KeyDown(KeyCode.Backspace);
		EngineHost.Step();
		EngineHost.KeyUp(KeyCode.Backspace);
		EngineHost.Step();

		Assert.Equal("moo", field.GetText());
		Assert.Equal(new[] { "moon", "moo" }, changes);
	}

	[Fact]
	public void TheWebViewAsksBeforeItLoadsAPage()
	{
		WebView view = new GameObject("Web").AddComponent<WebView>();
		List<string> asked = new List<string>();
		view.OnUrlLoading = (who, url) =>
		{
			asked.Add(url);
			// Returning false refuses the page; refused URLs are still passed here first.
			return !url.Contains("refused");
		};
		EngineHost.Step();

		Assert.True(view.LoadURL("http://example.com/page"));
		string printed = Printed(() => view.LoadURL("http://example.com/refused"));
		view.EvaluateJS("window.scrollTo(0, 0)");
		// The HTML is written to tmp.html in the temporary cache folder and loaded from there, so
		// that path is what OnUrlLoading receives.
		view.LoadHTMLstring("<p>Moon</p>");

		string page = Path.Combine(Application.temporaryCachePath, "tmp.html");
		Assert.Equal(new[] { "http://example.com/page", "http://example.com/refused", page }, asked);
		Assert.DoesNotContain("loads", printed);
		Assert.Equal("<p>Moon</p>", File.ReadAllText(page));

		// A view that marks its pages temporary removes the last one when it goes.
		view.isTMP = true;
		// DestroyImmediate removes the view at once, so the next line sees the file gone without a
		// frame passing.
		UnityEngine.Object.DestroyImmediate(view.gameObject);
		Assert.False(File.Exists(page));
	}

	[Fact]
	public void TheLicenceCheckIsRefusedAndTheAppQuits()
	{
		Zirconia licence = new GameObject("Zirconia").AddComponent<Zirconia>();

		// The check is not settled in the call; the refusal and the quit happen on the next frame.
		licence.CheckLicense(false, false);
		Assert.False(Application.HasQuit);
		// Step is passed as the action, so the log written during that frame is captured.
		string printed = Printed(EngineHost.Step);

		Assert.Contains("Zirconia license invalid", printed);
		Assert.True(Application.HasQuit);
		Assert.False(licence.IsWorking());
	}
}
