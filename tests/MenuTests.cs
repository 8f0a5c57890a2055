// The menu's jobs, from the main screen as the start runs it: the menu button opens NewMenuView on
// the page "MENU" of menu.json, and the start's own commands tap, drag, press keys and rotate.
using System;
using System.IO;
using System.Linq;
using Evrerel;
using Evrerel.Interface;
using Evrerel.Interface.Menu;
using UnityEngine;
using Xunit;
using static AppProcess;

/// <summary>
/// Uses the same class fixture as the main-screen tests. The constructor opens the menu, so every
/// test starts with it open on its root page.
/// </summary>
public class MenuTests : IClassFixture<ServerStandIn>, IDisposable
{
	private readonly ServerStandIn server;
	private readonly StringWriter log = new StringWriter();
	private readonly TextWriter console = Console.Out;
	private readonly Vector3 screen = new Vector3(Screen.width, Screen.height, Screen.dpi);

	public MenuTests(ServerStandIn server)
	{
		this.server = server;
		EngineHost.Reset();
		// Removes any downloaded FAQ file, so the FAQ shows its built-in questions unless a test
		// downloads one.
		foreach (string file in Directory.GetFiles(Application.temporaryCachePath, "faq.json", SearchOption.AllDirectories))
		{
			File.Delete(file);
		}
		Console.SetOut(log);
		OpenMenu();
	}

	public void Dispose()
	{
		// A menu left open would keep its back-key handler after the objects go.
		if (Menu != null)
		{
			Menu.Close();
		}
		// One more second lets the menu's closing run its course before the screen and engine are
		// reset.
		EngineHost.Run(1);
		Console.SetOut(console);
		EngineHost.SetScreen((int)screen.x, (int)screen.y, screen.z);
		EngineHost.Reset();
	}

	// A new start of the app (its menu builder goes with the last one), then the menu button.
	private static void OpenMenu()
	{
		Launch();
		Do("tap MenuButton");
		// One second lets the opening animation finish.
		EngineHost.Run(1);
	}

	private static NewMenuView Menu
	{
		// Null when no menu exists, which is what Dispose checks for.
		get { return UnityEngine.Object.FindObjectOfType<NewMenuView>(); }
	}

	// The texts on screen inside the menu, top to bottom.
	private static SpriteText[] Texts()
	{
		// Texts with empty content are left out. The highest y comes first, so index 0 is the page
		// title.
		return Menu.GetComponentsInChildren<SpriteText>().Where(text => !string.IsNullOrEmpty(text.Text))
			.OrderByDescending(text => text.get_position().y).ToArray();
	}

	private static SpriteText Text(string start)
	{
		// First throws when no text starts with the given words, so a missing row fails the test
		// right here.
		return Texts().First(text => text.Text.StartsWith(start));
	}

	private static string Title
	{
		// Single throws while two tabs exist, so the title is only read once a page slide has
		// finished.
		get { return Menu.GetComponentsInChildren<NewMenuTab>().Single().transform.Find("TitleBar(Clone)/Title").GetComponent<SpriteText>().Text; }
	}

	// A tap where the user sees the control, as "show" prints it.
	private static void Tap(Control control)
	{
		Vector2 at = Ui.At(control);
		Do("tap " + at.x + " " + at.y);
	}

	// Drags the page up (content follows the finger) until the row with that text is on screen.
	private static void ScrollTo(string start)
	{
		// Makes at most 20 drags of 400 pixels. It stops once the row's y lies more than 200
		// pixels inside half the screen height, measured from zero.
		for (int i = 0; i < 20 && !Texts().Any(text => text.Text.StartsWith(start) && Math.Abs(text.get_position().y) < Screen.height / 2f - 200); i++)
		{
			Do("drag 540 600 540 1000");
			EngineHost.Run(1);
		}
	}

	[Fact]
	public void TheMenuOpensOnItsRootASubPageSlidesInAndBackComesBackThenCloses()
	{
		Assert.True(Menu.IsOpened);
		Assert.Equal("Menu", Title);

		Tap(Text("Questions and answers"));
		EngineHost.Run(0.1f);
		NewMenuTab[] tabs = Menu.GetComponentsInChildren<NewMenuTab>();
		Assert.Equal(new[] { "MENU", "HELP_FAQ" }, tabs.Select(tab => tab.name));
		float left = Menu.get_position().x;
		Assert.True(tabs[0].get_position().x < left);
		// A tenth of a second in, the root tab has moved past the menu's left edge and the new tab
		// is still partway in.
		Assert.InRange(tabs[1].get_position().x - left, 1, Menu.get_size(false).x - 1);
		EngineHost.Run(1);
		Assert.Equal("Questions and answers", Title);

		Do("key escape");
		EngineHost.Run(1);
		Assert.Equal("Menu", Title);
		NewMenuView menu = Menu;
		Do("tap BackButton");
		EngineHost.Run(1);
		Assert.True(menu.IsClosed);
		Assert.False(Application.HasQuit);
	}

	[Fact]
	public void ALongPageScrollsByDragAndFlingAndStopsAtItsEnds()
	{
		float top = Text("Questions and answers").get_position().y;
		SpriteText website = Text("Website");
		float before = website.get_position().y;
		Do("drag 540 600 540 900");
		float dragged = website.get_position().y;
		// During the drag the text moves exactly as far as the finger. Once released, the fling
		// carries it more than 100 further.
		Assert.Equal(before + 300, dragged, 3);
		EngineHost.Run(1);
		Assert.True(website.get_position().y > dragged + 100);

		for (int i = 0; i < 10; i++)
		{
			Do("drag 540 300 540 1500");
		}
		EngineHost.Run(1);
		SpriteText last = Text("\u00a9");
		float end = last.get_position().y;
		// At the bottom end, a further drag is undone after a second, so the last row settles
		// where it was.
		Do("drag 540 300 540 1500");
		EngineHost.Run(1);
		Assert.Equal(end, last.get_position().y, 3);

		for (int i = 0; i < 10; i++)
		{
			Do("drag 540 1500 540 300");
		}
		EngineHost.Run(1);
		Assert.Equal(top, Text("Questions and answers").get_position().y, 3);
	}

	[Fact]
	public void EachRowsActionReachesInterfaceScript()
	{
		Tap(Text("Website"));
		Assert.Equal("http://www.example.com/", Application.OpenedURLs.Last());
		Tap(Text("Notification settings"));
		// The notification settings row adds no URL, so the list still holds only the website's.
		Assert.Single(Application.OpenedURLs);
		Tap(Text("More apps"));
		Assert.Equal("market://search?q=pub:Evrerel%20Technology", Application.OpenedURLs.Last());
		Tap(Text("Rate in the store"));
		Assert.Equal("market://details?id=" + Versions.BundleId, Application.OpenedURLs.Last());
		Tap(Text("Write to support"));
		Assert.Contains("Share: email to support@company.example, subject \"Support\", attachment : " + Device.GetDeviceDescription(), log.ToString());

		Do("tap star2");
		Do("tap ButtonSubmit");
		// Tapping "star2" and submitting prints the value 3.
		Assert.Contains("RateResultWithValue: 3", log.ToString());

		// The second entry of the app list; the row opens the market page for the app named in
		// openParameter after "title-".
		AppItem app = OurApps.GetApp(1);
		ScrollTo(app.title);
		Tap(Text(app.title));
		Assert.Equal("market://details?id=" + AppIds.AppIdByName(app.openParameter.Substring("title-".Length))
			+ "&referrer=utm_source%3Dmenu%26utm_campaign%3DSpaceMuseum", Application.OpenedURLs.Last());
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void TheFaqListsQuestionsAndAnswersScrollsToAnAnswerAndTakesADownloadedFile()
	{
		Tap(Text("Questions and answers"));
		EngineHost.Run(1);
		// Index 0 is the title, so index 1 is the first question. Closed questions are white at
		// full alpha, and an opened one is drawn at alpha 80 with its answer below.
		Assert.Equal("<color=#ffffffff>How do I see the next object?</color>", Texts()[1].Text);
		Tap(Text("<color=#ffffffff>How do I open the menu?"));
		EngineHost.Run(2);
		Assert.Equal("<color=#ffffff80>How do I open the menu?</color>\n\nTap the menu button at the top left of the screen.", Texts()[1].Text);

		// The file that the server stand-in serves.
		server.Serve("content.example", "FAQ/faq.json", File.ReadAllBytes(Path.Combine(Application.dataPath, "..", "stubs", "Server", "content", "content.example", "FAQ", "faq.json")));
		// The download runs in the background. The loop steps the engine until the completion line
		// is printed, or until 2000 steps have run.
		FAQProvider.PrepareFAQ("faq.json");
		for (int i = 0; i < 2000 && !log.ToString().Contains("FAQ JSON downloaded"); i++)
		{
			EngineHost.Step();
			System.Threading.Thread.Sleep(5);
		}
		Assert.Contains("FAQ JSON downloaded with status Complete", log.ToString());
		// A new start of the menu reads the downloaded file, whose two questions replace the
		// built-in ones.
		OpenMenu();
		Tap(Text("Questions and answers"));
		EngineHost.Run(1);
		Assert.Equal(new[] { "Questions and answers", "<color=#ffffffff>How do I see the previous object?</color>", "<color=#ffffffff>How do I close the menu?</color>",
			"<color=#ffffff80>How do I see the previous object?</color>\n\nTap the arrow at the left side of the screen.",
			"<color=#ffffff80>How do I close the menu?</color>\n\nTap its back button or press the back key of the phone." },
			Texts().Select(text => text.Text));
	}

	[Fact]
	public void TheGuideRowLoadsItsLocalPage()
	{
		Tap(Text("Guide"));
		EngineHost.Run(1);
		string page = Utils.AddFileScheme(Path.Combine(Application.streamingAssetsPath, "Html", "guide.html"));
		Assert.Contains(": loads " + page, log.ToString());
	}

	[Fact]
	public void RotateScrollsThePageBackToItsTop()
	{
		// Distance from the top of the screen down to the row, in the same units the rotation
		// check uses afterwards.
		float below = Screen.height / 2f - Text("Questions and answers").get_position().y;
		Do("drag 540 600 540 1000");
		EngineHost.Run(1);
		Assert.DoesNotContain(Texts(), text => text.Text == "Questions and answers");

		Do("rotate");
		EngineHost.Run(1);
		Assert.Equal(below, Screen.height / 2f - Text("Questions and answers").get_position().y, 3);
	}
}
