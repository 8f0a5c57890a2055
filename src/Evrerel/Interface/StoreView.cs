/*
 * A store panel that builds its subviews on first enable or first OpenItem, whichever comes first.
 * With more than one tab it builds a tabbed view that shares one StorePage across all tabs;
 * otherwise it builds a simple page. The store list (mainView and storeBar) and the item
 * description (secondaryView and descriptionBar) sit side by side. The Shift value slides them
 * horizontally, from 0 for the list to 1 for the description. shiftAnimation animates Shift
 * through Update over 0.25 seconds, and OnAnimationFinished deactivates whichever side ended
 * off-screen. The hardware back handler is bound only between DidOpen and DidClose.
 */
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Interface;

namespace Evrerel.Interface {
public class StoreView : Panel {
	private Control storeBar;
	private Control descriptionBar;
	private SpriteText descriptionTitle;
	
	private AnimatedFloat shiftAnimation;
	
	private Control mainView;
	private Control secondaryView;

	private StoreTabbedView storeSubView;
	private StorePage storePage;
	
	/// <summary>
	/// Counts instances that were constructed but not yet finalized; the finalizer decrements it
	/// only when the garbage collector runs, so the count lags behind destruction.
	/// </summary>
	public static int instanceCounter = 0;
	
	public StoreView() : base() {
		++instanceCounter;
	}
	
	public override void Awake() {
		base.Awake();	
		
		shiftAnimation = new AnimatedFloat();
		shiftAnimation.OnFinish = OnAnimationFinished;
	}
		
	public override void WillOpen() {
		base.WillOpen();
		// Lays the panel out against the parent's Control component each time it is about to open.
		Layout(gameObject.transform.parent.GetComponent<Control>());
	}
	
	/// <summary>
	/// Guards Init so it runs once.
	/// </summary>
	private bool storeInited = false;
	private StoreProvider.OnSomethingChangedDelegate onHiddenItemRestored;
	
	private void Init() {
		// A handler on a static event; OnDestroy removes it, so StoreProvider does not keep this
		// view alive.
		onHiddenItemRestored = () => {
			if(storePage != null) {
				storePage.ExternalReloadData();
			}			
		};
		StoreProvider.OnHiddenItemRestored += onHiddenItemRestored;
		
		storeBar = GetChild<NavigationBar>("StoreBar");
		
		(storeBar as NavigationBar).ForceInit();
		
		GameObject descriptionViewGO, storePageGO, tabsViewGO;
		int i;
		// Each tab is added with the same storePage object; TabSelected then tells that page which
		// tab to show, instead of building one page per tab.
		if(StoreProvider.Instance.GetTabCount() > 1) {
			descriptionViewGO = Instantiate(Resources.Load("Prefabs/Interface/Store/StoreDescriptionView")) as GameObject;
			storePage = (Instantiate(Resources.Load("Prefabs/Interface/Store/StorePage")) as GameObject).GetComponent<StorePage>();

			tabsViewGO = Instantiate(Resources.Load("Prefabs/Interface/Store/StoreTabbedView")) as GameObject;
			tabsViewGO.transform.parent = transform;
			storeSubView = tabsViewGO.GetComponent<StoreTabbedView>();
			storeSubView.TabSelectionChanged += TabSelected;
			for(i = 0; i < StoreProvider.Instance.GetTabCount(); ++i) {
				storeSubView.AddTab(StoreProvider.Instance.GetTabTitle(i), storePage.gameObject);
			}
			
			mainView = storeSubView;
		} else {
			descriptionViewGO = Instantiate(Resources.Load("Prefabs/Interface/Store/StoreDescriptionViewSimple")) as GameObject;
			storePage = (Instantiate(Resources.Load("Prefabs/Interface/Store/StorePageSimple")) as GameObject).GetComponent<StorePage>();			

			storePage.gameObject.transform.parent = transform;

			// Only the simple page gets its upper border from the store bar's design height; in
			// the tabbed branch, borders come from the prefab.
			storePage.BorderMax.y = storeBar.DesignSize.y;
			mainView = storePage;
		}
		descriptionViewGO.transform.parent = transform;
		
		secondaryView = descriptionViewGO.GetComponent<Control>().GetChild<Control>("DescriptionView");
		
		descriptionBar = descriptionViewGO.GetComponent<Control>().GetChild<NavigationBar>("DescriptionBar");
		(descriptionBar as NavigationBar).ForceInit();
		
		descriptionTitle = descriptionBar.GetChild<SpriteText>("Title");
		
		// The share button is wired only when the description view carries
		// StoreDescriptionViewSimple; it shares the entry the view currently shows.
		StoreDescriptionViewSimple descriptionViewSimple = secondaryView.GetComponent<StoreDescriptionViewSimple>();
		if(descriptionViewSimple != null) {
			descriptionViewSimple.shareButton = (descriptionBar as NavigationBar).GetChild<Button>("ShareButton");
			descriptionViewSimple.shareButton.OnButtonClick = delegate(Button self) {
				StoreProvider.Instance.ShareFromStore(descriptionViewSimple.CurrentStoreEntryID);
			};
		}
		
		var storeBackButton = (storeBar as NavigationBar).GetChild<Button>("BackButton");
		storeBackButton.OnButtonClick = (_) => CloseStore();
		
		var descriptionBackButton = (descriptionBar as NavigationBar).GetChild<Button>("BackButton");
		descriptionBackButton.OnButtonClick = (_) => CloseItem();
		
		
		var btnRestore = (storeBar as NavigationBar).GetChild<Button>("RestoreButton");
		btnRestore.OnButtonClick = (_) => RestorePurchases();		
		var btnRestoreNormalText = btnRestore.GetChild<SpriteText>("RestoreTextNormal");
		var btnRestorePressedText = btnRestore.GetChild<SpriteText>("RestoreTextPressed");		
		btnRestore.SetButtonStates(btnRestoreNormalText.transform, btnRestorePressedText.transform);
		btnRestoreNormalText.SetExpectedWidthAndHeight(64.0f, 64.0f);
		btnRestoreNormalText.Text = Localization.Localize("Restore", "store");
		btnRestorePressedText.SetExpectedWidthAndHeight(64.0f, 64.0f);
		btnRestorePressedText.Text = Localization.Localize("Restore", "store");
		
		var title = (storeBar as NavigationBar).GetChild<SpriteText>("Title");
		title.Text = Localization.Localize("STORE_NAVIGATION_TITLE", "store");
		
		// The description side starts hidden, and OpenItem activates it before sliding it in.
		descriptionBar.SetActive(false);
		secondaryView.SetActive(false);
		
		storeInited = true;
	}
	
	public override void OnEnableImplEvrerel() {
		StoreProvider.Instance.LoadStorePrefs();
			
		if(storeInited == false) {
			Init();		
		}

		// Reloads the page on every enable, after the store prefs are reloaded above.
		if(storePage != null) {
			storePage.ExternalReloadData();
		}
		
	}
	
	public override void Update() {		
		base.Update();
		
		// Shift changes only while an animation runs, so a settled view keeps its borders.
		if(shiftAnimation.Processing == true) {
			Shift = shiftAnimation.Update(Time.deltaTime);
		}
	}
	
	/// <summary>
	/// Forwards the tab index only in the multi-tab layout, where storePage is shared by the tabs.
	/// </summary>
	private void TabSelected(int tabIndex) {
		if(StoreProvider.Instance.GetTabCount() > 1) {
			(storePage as StorePageWithBanner).TabIndex = tabIndex;
		}
	}
	
	
	/// <summary>
	/// Example with Width 320 and Shift set to 0.5: the main borders become -160 and 160, and the
	/// secondary borders become 160 and -160, so both sides are moved 160 units left of their rest
	/// positions. The getter returns -(-160)/320 = 0.5.
	/// </summary>
	public float Shift {
		get {
			return -mainView.BorderMin.x / Width;
		}
		
		private set {
			var mainShift = Width * value;
			mainView.BorderMin.x = storeBar.BorderMin.x = -mainShift;
			mainView.BorderMax.x = storeBar.BorderMax.x = mainShift;
			
			var secondaryShift = Width * (1.0f - value);
			secondaryView.BorderMin.x = descriptionBar.BorderMin.x = secondaryShift;
			secondaryView.BorderMax.x = descriptionBar.BorderMax.x = -secondaryShift;
		}		
	}
	
	/// <summary>
	/// Screen width in design units, for example 640 pixels at PixelScale 2 gives 320.
	/// </summary>
	public float Width {
		get {
			return Screen.width / PixelScale;
		}
	}
	
	/// <summary>
	/// True for any nonzero Shift, including while the description is still sliding in or out.
	/// </summary>
	private bool IsItemOpened {
		get {
			return Shift != 0.0f;
		}
	}
	
	/// <summary>
	/// Converts the in-app ID to an entry index through StoreProvider, then opens that entry.
	/// </summary>
	public void OpenItem(string inappID, bool immediately) {
		var storeItemIndex = StoreProvider.Instance.GetEntryIndexByInAppID(inappID);
		Debug.Log("OpenItem " + inappID + " index = " + storeItemIndex);
		OpenItem(storeItemIndex, immediately);
	}
	
	/// <summary>
	/// Selects the entry's tab, sets the title, loads the entry into the description view, and only
	/// then starts the slide.
	/// </summary>
	public void OpenItem(int storeItemIndex, bool immediately = false) {
		if(storeInited == false) {
			Init();		
		}
		
		StoreEntry entry = StoreProvider.Instance.GetStoreEntryByIndex(storeItemIndex);
		
		if(storeSubView != null) {
			storeSubView.SelectTab(entry.tabIndex);
		}
		
		// The title is the entry's own title, unless the secondary view is the simple kind, in
		// which case it is a localized generic label.
		if((secondaryView as StoreDescriptionViewSimple) == null) {
			descriptionTitle.Text = entry.title;
		} else {
			descriptionTitle.Text = Localization.Localize("STORE_DESCRIPTION");
		}
		
		secondaryView.GetComponent<StoreDescriptionViewBase>().LoadData(entry);
		
		OpenItem(immediately);
	}
	
	private void OpenItem(bool immediately) {
		descriptionBar.SetActive(true);
		secondaryView.SetActive(true);
		
		// The immediate path sets Shift to 1 and runs the finish handler directly, hiding the
		// list. The animated path starts from 0 and animates toward 1.
		if(immediately == true) {
			Shift = 1.0f;
			OnAnimationFinished();
		} else {		
			Shift = 0.0f;		
			shiftAnimation.StartAnimation(1.0f, Shift, Curve.Linear, 0.25f);
		}
	}
	
	private void CloseItem() {
		Audio.PlayClick();

		// The list side was deactivated when the item finished opening, so it must be active again
		// before it slides back in.
		mainView.SetActive(true);
		storeBar.SetActive(true);
		shiftAnimation.StartAnimation(0.0f, Shift, Curve.Linear, 0.25f);
	}
	
	/// <summary>
	/// Snaps back to the list with no animation and leaves only the list side active.
	/// </summary>
	private void CloseItemImmediately() {
		Shift = 0.0f;
		mainView.SetActive(true);
		storeBar.SetActive(true);
		descriptionBar.SetActive(false);
		secondaryView.SetActive(false);
	}
	
	/// <summary>
	/// Decides by the final Shift which side is off-screen and deactivates that side.
	/// </summary>
	private void OnAnimationFinished() {
		if(IsItemOpened == true) {
			mainView.SetActive(false);
			storeBar.SetActive(false);
		} else {
			secondaryView.SetActive(false);
			descriptionBar.SetActive(false);
		}
	}
	
	private void OnBackButton() {
		if(IsItemOpened == true) {
			CloseItem();
		} else {
			CloseStore();
		}
	}
	
	private void CloseStore() {
		Audio.PlayClick();
		Close();
	}
	
	public override void DidOpen() {
		base.DidOpen();
		
		HardwareInputManager.BackPressed += OnBackButton;
	}
	
	public override void DidClose() {
		HardwareInputManager.BackPressed -= OnBackButton;
			
		// Leaves the panel showing the list, so it reopens on the store rather than on an item.
		if(IsItemOpened == true) {
			CloseItemImmediately();
		}
		
		base.DidClose();
	}
	
	private void RestorePurchases() {
		Audio.PlayClick();
		Billing.Instance.restoreItems();
	}
	
	/// <summary>
	/// Removes the static handler added in Init, so StoreProvider holds no reference to this
	/// destroyed view.
	/// </summary>
	public override void OnDestroy() {
		StoreProvider.OnHiddenItemRestored -= onHiddenItemRestored;
		base.OnDestroy();
	}
		
	~StoreView() {
		--instanceCounter;
	}
}
}
