/*
 * Drives the main spacecraft screen. It shows the current object's localized title, mission type
 * and launch line, steps through objects behind a black fade, and lays out two companion-app
 * buttons whose visibility and store edition come from a JSON config. Awake wires the skyCore,
 * viewer, orientation and menu callbacks, applies the cached config file, then starts a download
 * that re-parses it; the download repeats on every resume. The fadeAnimation field is shared:
 * ObjectChanged creates it or restarts it toward clear, GoNextAnimated drives it to black and
 * switches object when it finishes, and Update draws it on _mainFade. Menu commands arrive by name
 * and are looked up in two tables filled by CreateMenu.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Evrerel;
using Evrerel.Interface;
using Evrerel.Interface.Menu;
using Evrerel.MathLib;
using Evrerel.Network;

using MiniJSON;

public class InterfaceScript : Evrerel.Interface.Control, IMenuController
{
	[SerializeField]
	private Camera interfaceCamera;
	
	[SerializeField]
	private SkyCore skyCore;

	[SerializeField]
	private ObjectViewerControl objectViewer;
	
	[SerializeField]
	private PanelManager panelManager;
	
	[SerializeField]
	private AlertManager alertManager;
	
	[SerializeField]
	private AdsScript adsScript;
	
	[SerializeField]
	private CameraFadeScript _mainFade;
	
	[SerializeField]
	private Orientation orientation;
	
	public event Action OrientationChanged;
	
	[SerializeField]
	private Button menuButton;

	[SerializeField]
	private Button prevButton;
	
	[SerializeField]
	private Button nextButton;

    [SerializeField]
    private SpriteText title;

	[SerializeField]
	private ScrollingText type;

	[SerializeField]
	private ScrollingText launch;

	[SerializeField]
	private Button solarWalk;

	[SerializeField]
	private Button starWalk;

	/// <summary>
	/// Created by CreateMenu; the OpenItem and ScrollToRow actions rebuild the menu if this is
	/// still null.
	/// </summary>
	private NewMenuView _menuView;
	
	/// <summary>
	/// Visibility flags from the config; until one is parsed, the SolarWalk button may show and the
	/// StarWalk one may not.
	/// </summary>
	private bool starShow;
	private bool solarShow = true;

	/// <summary>
	/// Choose the free store edition when neither app is installed; both stay true until a config
	/// says otherwise.
	/// </summary>
	private bool solarFree = true;
	private bool starFree = true;

	private string configURL = "http://config.example/space-museum/AndroidConfig";
	/// <summary>
	/// Four variants each, from GetButtonStrings: normal, pressed, and the same two with a line
	/// break.
	/// </summary>
	private string[] solarStrings;
	private string[] starStrings;

	
	/// <summary>
	/// Keyed by menu action name; filled in CreateMenu and read by both PerformAction
	/// implementations.
	/// </summary>
	private Dictionary<string, Action<string>> _menuActions;
	
	private Dictionary<string, Func<string, bool>> _menuResultActions;

	/// <summary>
	/// Calls made through IMenuController land here, not on the public PerformAction below, so they
	/// are not logged to Flurry; an unknown name throws.
	/// </summary>
	void IMenuController.PerformAction(string name, string parameter)
	{
		Action<string> action;
		if (_menuActions.TryGetValue(name, out action))
		{
			action(parameter);
		}
		else
		{
			throw new InvalidOperationException("Invalid menu action: " + name);
		}
	}
	
	/// <summary>
	/// Same lookup against the boolean-returning table, where only "Account" is registered.
	/// </summary>
	bool IMenuController.PerformResultAction(string name, string parameter)
	{
		Func<string, bool> action;
		if (_menuResultActions.TryGetValue(name, out action))
		{
			return action(parameter);
		}
		else
		{
			throw new InvalidOperationException("Invalid menu action: " + name);
		}
	}
	
	public override void Awake()
	{
		base.Awake();
		#region AppsFlyer
		
		// These two lines start the AppsFlyer tracking
		AppsFlyer.setAppsFlyerKey ("YOUR_APPSFLYER_KEY");
		AppsFlyer.trackAppLaunch ();

		#endregion

		Application.targetFrameRate = 60;
		
		Dispatcher.EnsureDispatcher();

		// The Href colour becomes "#RRGGBB" for normal text, with the alpha byte c0 appended for
		// the pressed state, e.g. "#FF8000" and "#FF8000c0". These strings must exist before any
		// LayoutButtons call.
		Color linkColor = Styles.Instance.ColorByKey("Href");
		string linkHex = HexConverter(linkColor);
		string linkHexPressed = linkHex + "c0";
		solarStrings = GetButtonStrings("GoToSolarWalk", linkHex, linkHexPressed);
		starStrings = GetButtonStrings("GoToStarWalk", linkHex, linkHexPressed);

		// On each object change the labels are localized again, using the object's ID as the key
		// suffix, and the buttons are laid out again because the button set depends on the
		// object's solarWalk and starWalk flags.
		skyCore.ObjectChanged += () =>
			{

                string name = skyCore.CurrentObject.ID;

                title.Text = Localization.Localize("shortname_" + name, "name");
				
				type.Text = Localization.Localize("MISSION_TYPE_TAG_NAME") + ": " + Localization.Localize("MISSION_TYPE_TAG_VALUE_" + name, "info");
				launch.Text = Localization.Localize("LAUNCH_DATE_TAG_NAME") + ": " + Localization.Localize("MISSION_LAUNCH_DATE_TAG_VALUE_" + name, "info");

				LayoutButtons();

				FlurryAgent.Instance.logEvent("ObjectChanged");
				
				// The first change creates the fade and brings the screen out of black over 3
				// seconds. Later changes fade from the overlay's current value back to clear over
				// 0.5 seconds, which completes the transition GoNextAnimated began.
				if (fadeAnimation == null)
				{
					fadeAnimation = new AnimatedFloat();
					fadeAnimation.StartAnimation(0.0f, 1.0f, Curve.NonLinear, 3.0f);
				}
				else
				{
					fadeAnimation.StartAnimation(0.0f, fadeAnimation.Current, Curve.NonLinear, 0.5f);
				}
			};
		
		// Touching the viewed object dismisses any open panel.
		objectViewer.OnTouch = () =>
			{
				panelManager.CloseAll();
			};
		
		// The menu panel type must be registered before CreateMenu asks panelManager for it.
		panelManager.RegisterPanel<NewMenuView>("Menu/MenuView");
		
		CreateMenu();
		
        orientation.OrientationChanged += () => LayoutButtons();
        orientation.OrientationChanged += () => OrientationChanged.Raise();

		Audio.IsSoundsOn = () => true;
		Audio.IsMusicOn = () => true;

        // The config cached by an earlier run is applied at once, so the buttons match the last
        // known settings; then a fresh download is started that overwrites the file and parses it
        // again.
        string configPath = ConfigPath();
        if (File.Exists(configPath))
        {
            ParseConfig(configPath);
        }
        UpdateConfig(configPath);
    }

    private bool applicationWasPaused;
    /// <summary>
    /// Refreshes the config only on a resume: a call with false that follows one with true.
    /// </summary>
    void OnApplicationPause(bool isPaused)
    {
        if (applicationWasPaused && !isPaused)
        {
            UpdateConfig(ConfigPath());
        }
        applicationWasPaused = isPaused;
    }

    private string ConfigPath()
    {
        return System.IO.Path.Combine(Application.persistentDataPath, "config");
    }

    private void UpdateConfig(string path)
    {
        DownloadFile.Load(new Uri(configURL), path, (status) =>
        {
            // NotModified also parses the file at path again; any other status leaves the current
            // flags unchanged.
            if (status == DownloadFile.DownloadStatus.Complete || status == DownloadFile.DownloadStatus.NotModified) {
                ParseConfig(path);
            } else {
                Debug.Log("can't load config");
            }
        });
    }

    /// <summary>
    /// Returns without changes when the file can't be read or isn't a JSON object. Otherwise it
    /// expects both "SolarWalk" and "StarWalk" objects with "show" and "free" entries, and applies
    /// the new flags through LayoutButtons.
    /// </summary>
    private void ParseConfig(string path) {
        string configData = Utils.ReadAllText(path);
        if (configData == null) {
            Debug.Log("load null config");
            return;
        }

        Dictionary<string, object> deserializedConfig =
            Json.Deserialize(configData) as Dictionary< string, object >;

        if (deserializedConfig == null) {
            Debug.Log("load bad config\n" + configData);
            return;
        }

        Dictionary<string, object> solarwalkConfig = deserializedConfig["SolarWalk"] as Dictionary<string, object>;
        Dictionary<string, object> starwalkConfig = deserializedConfig["StarWalk"] as Dictionary<string, object>;

        solarShow = 	Convert.ToBoolean(solarwalkConfig["show"]);
        starShow = 		Convert.ToBoolean(starwalkConfig["show"]);
        solarFree = 	Convert.ToBoolean(solarwalkConfig["free"]);
        starFree = 		Convert.ToBoolean(starwalkConfig["free"]);

        LayoutButtons();
    }

	/// <summary>
	/// Builds both action tables and initializes the menu panel from menu.json in StreamingAssets.
	/// Calling it again replaces the tables and initializes the panel again.
	/// </summary>
	private void CreateMenu()
	{
		_menuActions = new Dictionary<string, Action<string>>
		{
			{
				"OpenItem", (x) =>
				{
					if (_menuView == null)
						CreateMenu();
					
					_menuView.OpenItem(x, null, false);
				}
			},
			{
				"OpenUrl", (x) =>
				{
					OpenMenuUrl(x);
				}
			},
			{
				"OpenMarket", (x) =>
				{
					Market.OpenMarket(x, true, "menu", "SpaceMuseum");
				}
			},
			{
				"Rate", (_) =>
				{
					Market.OpenMarket(Versions.BundleId);
				}
			},
			{
				"SendFeedback", (_) =>
				{
					SendFeedback();
				}
			},
			{
				"ScrollToRow", (x) =>
				{
					if (_menuView == null)
						CreateMenu();
					
					// The parameter is a row number as text, e.g. "3"; Convert.ToInt32 throws on
					// text that isn't numeric.
					_menuView.ScrollToRow(Convert.ToInt32(x));
				}
			},
			{
				"RateWithValue", (x) =>
				{
					int rateWithValue = Convert.ToInt32(x);
                    alertManager.RateResultWithValue(rateWithValue, false);
				}
			},
		};
		
		_menuResultActions = new Dictionary<string, Func<string, bool>>
		{
			{
				"Account", (x) => IsURLAccepted(x)
			},
		};
		
		_menuView = panelManager.GetPanel<NewMenuView>();
		_menuView.Init(this, MenuBuilder.Instance, System.IO.Path.Combine(Application.streamingAssetsPath, "menu.json"));	
	}
	
	private bool IsURLAccepted(string str) {
		return true;
	}

	/// <summary>
	/// The value "notificationSettings" opens the system settings when that is possible and
	/// otherwise does nothing; any other value is opened as a URL.
	/// </summary>
	void OpenMenuUrl(string url) {
		switch (url) {
			case "notificationSettings":
				if (OpenURLManager.Instance.CanOpenSettings()) {
					OpenURLManager.Instance.OpenSettings();
				}
				break;
			default:
				Application.OpenURL(url);
				break;
		}
	}
	
	/// <summary>
	/// Returns [normal, pressed, normal with break, pressed with break]. The break goes before the
	/// first "&lt;color" in the template, and that index fits the replaced strings only while
	/// %LINK_COLOR% appears after it, as it does inside the colour tag.
	/// </summary>
	string[] GetButtonStrings(string tag, string linkHex, string linkHexPressed)
	{
		string[] result = new string[4];
		string templ = Localization.Localize(tag);
		result[0] = templ.Replace("%LINK_COLOR%", linkHex);
		result[1] = templ.Replace("%LINK_COLOR%", linkHexPressed);
		int index = templ.IndexOf("<color");
		result[2] = result[0].Insert(index, "\n");
		result[3] = result[1].Insert(index, "\n");
		return result;
	}

	void Start()
	{
		// Every navigation button first closes open panels, so no panel stays over a changed
		// object.
		menuButton.OnButtonClick = (_) =>
		{
			panelManager.CloseAll();
			panelManager.Open<NewMenuView>();
		};

		prevButton.OnButtonClick = (_) =>
		{
			panelManager.CloseAll();
			GoNextAnimated(-1);
		};
		
		nextButton.OnButtonClick = (_) =>
		{
			panelManager.CloseAll();
			GoNextAnimated(1);
		};

		// The companion buttons pass the store edition chosen by the config's free flag.
		solarWalk.OnButtonClick = (_) =>
		{
			GoTo("SolarWalk2", "solarwalk2", solarFree);
		};

		starWalk.OnButtonClick = (_) =>
		{
			GoTo("StarWalk2", "starwalk2", starFree);
		};        

		// Applies style colours and font sizes to this whole hierarchy.
		UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
		
		Evrerel.NotificationScript.Instance.Receive += (object sender, NotificationEventArgs e) => {
			Debug.Log("RemotePushAccepted");
		};

	}

	/// <summary>
	/// Rounds each channel to the range 0–255, e.g. 0.5 gives (int)(127.5 + 0.5) = 128, written as
	/// 80; alpha is dropped.
	/// </summary>
	string HexConverter(Color c)
	{
		int r= (int)(c.r*255+0.5);
		int g= (int)(c.g*255+0.5);
		int b= (int)(c.b*255+0.5);
		return "#" + r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
	}

	private AnimatedFloat fadeAnimation;
	
	/// <summary>
	/// Fades to black, then switches by skip (+1 or -1) in the finish callback, so the change
	/// happens unseen. Does nothing until the first ObjectChanged has created the fade.
	/// </summary>
	void GoNextAnimated(int skip)
	{
		if (fadeAnimation == null)
			return;
		
		// An ad is offered when crossing a multiple-of-5 boundary: forward from index 4 (4 + 1 =
		// 5) or back from index 5. The same boundary therefore counts in both directions.
		bool showAd = skip > 0 && MathEx.Remainder(skyCore.CurrentIndex + 1, 5) == 0
			|| skip < 0 && MathEx.Remainder(skyCore.CurrentIndex, 5) == 0;
		
		fadeAnimation.OnFinish = () =>
		{
			if (showAd && adsScript.ReadyToShowInterstitial()) {
				adsScript.TurnInterstitial();
			}
            // Cleared before GoNext, so the following fade back to clear, which reuses this
            // AnimatedFloat, does not switch objects again.
            fadeAnimation.OnFinish = null;
            skyCore.GoNext(skip);
		};
		
		fadeAnimation.StartAnimation(1.0f, fadeAnimation.Current, Curve.NonLinear, 0.5f);
	}
	
	void Update()
	{
		// Half the screen height makes one world unit equal one pixel, e.g. 540 for a screen 1080
		// pixels tall.
		interfaceCamera.orthographicSize = Screen.height / 2f;

		MouseManager.Update();
		HardwareInputManager.Update();

		if (fadeAnimation != null && fadeAnimation.Processing)
		{
			// The step is capped at 0.03 s, so a long frame can't make the fade jump.
			float alpha = fadeAnimation.Update(Mathf.Min(Time.deltaTime, 0.03f));
			
			_mainFade.color = new Color(0.0f, 0.0f, 0.0f, alpha);
			
			// The overlay stays enabled only while it has some opacity.
			if (alpha > 0.0f && _mainFade.enabled == false)
			{
				_mainFade.enabled = true;
			}
			else if (alpha == 0.0f && _mainFade.enabled == true)
			{
				_mainFade.enabled = false;
			}
		}
		Layout();
	}
	
	/// <summary>
	/// Shows each companion button only when both the config and the current object allow it, then
	/// stacks SolarWalk above StarWalk.
	/// </summary>
	void LayoutButtons()
	{
		SkyCore.MissionData data = skyCore.CurrentObject;

		bool showSolar = solarShow && data.solarWalk;
		bool showStar = starShow && data.starWalk;

		LayoutTextButton(solarWalk, solarStrings, showSolar);
		LayoutTextButton(starWalk, starStrings, showStar);

		if (showSolar)
		{
            // E.g. StarWalk at 10 with height 40 puts SolarWalk at 52, 2 units above it; without
            // StarWalk, SolarWalk takes StarWalk's position.
            solarWalk.BorderMin.y = starWalk.BorderMin.y + (showStar ? starWalk.DesignSize.y + 2 : 0);
		}

		Layout();
	}

    private void LayoutTextButton(Button textButton, string[] buttonStrings, bool show)
    {
		textButton.SetActive(show);
		if (!show) {
			return;
		}
		var text = textButton.normalControl as SpriteText;
		var textPressed = textButton.pressedControl as SpriteText;
		Vector2 textSize = text.get_size(true);
		float expectedWidth = textSize.x;
		float textWidthNormal = text.GetTextWidthForCharacterSize(buttonStrings[0], text.RealCharacterSize);
		float textWidthWithBreak = text.GetTextWidthForCharacterSize(buttonStrings[2], text.RealCharacterSize);
		int stringsOffset = (textWidthNormal > expectedWidth && textWidthWithBreak < expectedWidth) ? 2 : 0;
		text.Text = buttonStrings[stringsOffset + 0];
		textPressed.Text = buttonStrings[stringsOffset + 1];
		text.SetExpectedWidth(textButton.get_size(true).x);
		
		// The height is rounded up to a whole unit and copied to the button, so the button sizes
		// to its text.
		text.DesignSize.y = Mathf.Ceil(text.DesignSize.y);
		textButton.DesignSize = text.DesignSize;
	}

	void GoTo(string name, string urlPrefix, bool free) {
		panelManager.CloseAll();
		string urlPostfix = "://select/" + skyCore.CurrentObject.link;
		string bundleId = Evrerel.AppIds.AppIdByName(name);
		string freeBundleId = bundleId + "Free";
		bool hasWalkApp = Market.IsAppInstalled(bundleId);
		bool hasFreeWalkApp = !hasWalkApp && Market.IsAppInstalled(freeBundleId);
		if (hasWalkApp) {
			FlurryAgent.Instance.logEvent("Open " + name);
			Application.OpenURL(urlPrefix + urlPostfix);
		} else if (hasFreeWalkApp) {
			FlurryAgent.Instance.logEvent("Open " + name + "Free");
			Application.OpenURL(urlPrefix + "free" + urlPostfix);
		} else {
			FlurryAgent.Instance.logEvent("OpenMarket " + name + (free ? "Free" : ""));
			Market.OpenMarket(free ? freeBundleId : bundleId, true ,"affiliate", "SpaceMuseum");
		}
	}
	
	/// <summary>
	/// Logs the event and opens a support mail that carries the device description.
	/// </summary>
	void SendFeedback()
	{
		FlurryAgent.Instance.logEvent("Help - Support Mail");
		Sharing.Instance.ShareEmail(Device.GetDeviceDescription(), null, "Support", "support@company.example");
	}
	
	public bool IsItemEnabled(string name)
	{
		return true;
	}
	
	public void PlayClick()
	{
		Audio.PlayClick();
	}
	
	/// <summary>
	/// Direct calls on the class reach this version, which logs the action name and parameter (null
	/// shown as "null") before running the action; unknown names throw.
	/// </summary>
	public void PerformAction(string name, string parameter)
	{
		Action<string> action;
		if (_menuActions.TryGetValue(name, out action))
		{
			FlurryAgent.Instance.logEvent("Menu.PerformAction " + (name ?? "null"), new Dictionary<string, string>
			{
				{ "Parameter", parameter ?? "null" },
			});
			action(parameter);
		}
		else
		{
			throw new InvalidOperationException("Invalid menu action: " + name);
		}
	}
	
	public bool GetBoolean(string name)
	{
		return false;
	}
	
	public void SetBoolean(string name, bool value)
	{
	}

	public string GetString(string name)
	{
		return String.Empty;
	}

	public void SetString(string name, string value)
	{
	}
	
	public float GetFloat(string name)
	{
		return 0.0f;
	}
	
	public void SetFloat(string name, float value)
	{
	}
}
