/*
 * Keeps the in-app store catalog as a flat list of StoreEntry objects, built from a JSON store
 * file in streaming assets, with parent/child bundle links kept as lists of indexes. A second
 * prefs JSON adds tab layout, colors, bubbles, sales and unlock modes. The lazily created
 * singleton subscribes to the internet checker and Billing, then Init parses the catalog, asks
 * billing for price details, starts a prefs download, restores purchases and checks content
 * versions. Billing callbacks update prices and move entries between Stored, StoreItemBought and
 * installed states, passing purchases down to children and raising the static OnSomethingChanged.
 * LoadStorePrefs rebuilds the tabs only while updateStorePrefs is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using Evrerel.Network;

public class StoreProvider
{
    public delegate void OnSomethingChangedDelegate();
    /// <summary>
    /// Raised once after every purchase result and once after each batch of restored items.
    /// </summary>
    public static OnSomethingChangedDelegate OnSomethingChanged;
    /// <summary>
    /// Raised after a restore batch that held a hidden entry, once the prefs have been reloaded.
    /// </summary>
    public static OnSomethingChangedDelegate OnHiddenItemRestored;
    /// <summary>
    /// Read once in InitBilling, so it must be assigned before Instance is first read; a null
    /// delegate or an empty key skips Google billing setup.
    /// </summary>
    public static Func<string> StoreKey;

    /// <summary>
    /// Only entries added through the JSON overload of AddStoreEntry forward their OnItemOpen here.
    /// </summary>
    public event Action<string> OnItemOpen;
    /// <summary>
    /// Raised for every unsuccessful purchase result except UserCancelled.
    /// </summary>
    public event Action<Billing.PurchaseResult> OnUnlockFailed;

    private static StoreProvider _instance;
    public static StoreProvider Instance
    {
        get
        {
            // Order matters: InitBilling sets _billing, which Init uses. _instance is assigned
            // before Init runs, so code reached from Init that reads Instance gets this object
            // rather than building another.
            if (_instance == null)
            {
                _instance = new StoreProvider();
                InternetChecker.Instance.InternetAvailableAction += _instance.InternetConnectionExists;
                _instance.InitBilling();
                _instance.Init();
            }
            return _instance;
        }
    }

    public static Action<string> ShareFromStoreAction;

    /// <summary>
    /// Each entry's position in this list is its entryIndex; the children map, tabs and banners all
    /// store these positions. Entries are therefore replaced in place rather than removed, except
    /// by Clear.
    /// </summary>
    private List<StoreEntry> storeEntries = new List<StoreEntry>();
    /// <summary>
    /// Maps a parent entry index to its child indexes. Every entry parsed through the JSON overload
    /// gets a key, possibly with an empty list. Placeholder children created only by name get none.
    /// </summary>
    private Dictionary<int, List<int>> indexPathToChildrenIndeces = new Dictionary<int, List<int>>();
	/// <summary>
	/// AddTab appends to tabItems, tabBanners and tabTitles together, so a tab index picks the same
	/// tab in each. tabItems holds entry indexes in display order.
	/// </summary>
	private List<List<int>> tabItems = new List<List<int>>();
    private List<int> tabBanners = new List<int>();
    private List<string> tabTitles = new List<string>();
	/// <summary>
	/// Starts true so the first LoadStorePrefs parses the prefs file.
	/// </summary>
	private bool updateStorePrefs = true;
    /// <summary>
    /// Also applied to entries added later by both AddStoreEntry overloads.
    /// </summary>
    private bool makeAllItemsFree;
    private bool disableUnlockAllItems;

    /// <summary>
    /// Incremented by the constructor and decremented by the finalizer.
    /// </summary>
    public static int instanceCounter;

	public bool RemoveEnabled { get; private set; }
	public bool AutoResume { get; private set; }  
    public bool PackProgressEnabled { get; private set; }

    private Billing _billing;

    public Color? interfaceColorUnlock;
    public Color? interfaceColorShop;

    public bool shouldUpdateProduct = false;
    
    public StoreProvider()
    {
        instanceCounter++;
    }

    /// <summary>
    /// The setter pushes the flag to every existing entry. A prefs "AppOfTheDay" value writes the
    /// field directly instead.
    /// </summary>
    public bool MakeAllItemsFree
    {
        get { return makeAllItemsFree; }
        set
        {
            makeAllItemsFree = value;
            foreach (StoreEntry storeEntry in storeEntries)
            {
                storeEntry.IsFree = makeAllItemsFree;
            }
        }
    }

    /// <summary>
    /// The setter writes Buy into each existing entry's unlockMode. A later prefs load can set
    /// modes again from "unlocks".
    /// </summary>
    public bool DisableUnlockAllItems
    {
        get
        {
            return disableUnlockAllItems;
        }
        set
        {
            disableUnlockAllItems = value;
            foreach (StoreEntry storeEntry in storeEntries)
            {
                storeEntry.unlockMode = UnlockMode.Buy;
            }
        }
    }
    
    /// <summary>
    /// Billing price callback. In each entry, the first position of the store ID in storeIDs
    /// receives the price, so one ID shared by several entries updates all of them. Example:
    /// storeIDs ["a","a_sale"] and id "a_sale" give SetPrice(1, price).
    /// </summary>
    private void OnDetailsUpdated(string id, string price)
	{
		foreach (StoreEntry storeEntry in storeEntries)
		{
			for (int i=0; i<storeEntry.storeIDs.Count; i++)
			{
				if (storeEntry.storeIDs[i] == id)
				{
					storeEntry.SetPrice(i, price);
					break;
				}
			}
		}
	}

    /// <summary>
    /// Billing purchase callback. Only the first entry holding the store ID is handled. A Purchased
    /// or Owned result marks that entry and its descendants bought. Any other result resets the
    /// entry to Stored.
    /// </summary>
    private void OnPurchaseItem(string id, Billing.PurchaseResult resultCode)
    {
        Debug.Log("StoreProvider.OnPurchaseItem "+id+
            " with result code: "+resultCode);
        

        if (resultCode == Billing.PurchaseResult.Purchased || resultCode == Billing.PurchaseResult.Owned)
        {
            FlurryAgent.Instance.logEvent("BuyComplete_"+id);
            FlurryAgent.Instance.logEvent("BuyComplete", new Dictionary<string,string>() 
            {
                {"productID", id}
            });
            Debug.Log("BuyComplete "+id);
            foreach (StoreEntry storeEntry in storeEntries)
                if (storeEntry.HasStoreID(id))
                {
                    OnPurchaseItem(storeEntry.entryIndex, resultCode);
                    // The parent's state is forced to refresh because a bundle's own state may
                    // depend on its children being bought.
                    if (storeEntry.parentIndex != -1)
                    {
                        var pStoreEntry = storeEntries[storeEntry.parentIndex];
                        pStoreEntry.ForceStateChanged();
                    }
                    // Only a fresh purchase installs here; an Owned result leaves installing to
                    // other paths, such as InternetConnectionExists.
                    if (resultCode != Billing.PurchaseResult.Owned)
                    {
                        storeEntry.Install(true);
                    }
                    break;
                }
        }
        else
        {
            if (resultCode != Billing.PurchaseResult.UserCancelled)
            {
                if (OnUnlockFailed != null)
                {
                    OnUnlockFailed(resultCode);
                }
            }
            foreach (var storeEntry in storeEntries)
            {
                if (storeEntry.HasStoreID(id))
                {
                    // Stored is what ItemBought and BoughtAllChildren treat as not bought.
                    storeEntry.State = StoreItemState.Stored;
                    break;
                }
            }
        }

		if (OnSomethingChanged != null)
			OnSomethingChanged();
    }

    /// <summary>
    /// Walks an entry and, recursively, every child in the children map. Only Stored entries become
    /// StoreItemBought; bought or installed ones keep their state. Example: bundle 0 with children
    /// 3 and 4 marks 0, then 3, then 4.
    /// </summary>
    private void OnPurchaseItem(int index, Billing.PurchaseResult resultCode)
    {
        var storeEntry = storeEntries[index];
        if (storeEntry.State == StoreItemState.Stored)
        {
            storeEntry.State = StoreItemState.StoreItemBought;
        }
        if (storeEntry.HasChildren)
            foreach (int childIndex in indexPathToChildrenIndeces[storeEntry.entryIndex])
            {
                var childEntry = storeEntries[childIndex];
                OnPurchaseItem(childEntry.entryIndex, resultCode);
            }
    }

    /// <summary>
    /// False for an entry without children; otherwise true once no child is still Stored. Example:
    /// children Installed and StoreItemBought give true.
    /// </summary>
    public bool BoughtAllChildren(StoreEntry se)
    {
        if (!se.HasChildren) return false;
        foreach (int childIndex in indexPathToChildrenIndeces[se.entryIndex])
        {
            var childEntry = storeEntries[childIndex];
            if (childEntry.State == StoreItemState.Stored) return false;
        }
        return true;
    }

    /// <summary>
    /// Uses the dictionary indexer, so an entry with no key in the children map throws
    /// KeyNotFoundException.
    /// </summary>
    public List<int> GetEntryChildren(StoreEntry se)
    {
        return indexPathToChildrenIndeces[se.entryIndex];
    }
	
	/// <summary>
	/// Billing restore callback. Each restored store ID marks the first still-Stored entry holding
	/// it, together with its children, as bought, then installs that entry.
	/// </summary>
	public void OnRestoredItems(string[] itemIDs)
	{
        bool hadHiddenItem = false;
		foreach (string item in itemIDs)
		{
			foreach (var storeEntry in storeEntries)
			{
                // A restore counts only for entries still Stored. Re-restoring an owned item
                // changes nothing, and only a hidden one triggers the prefs reload.
                if (storeEntry.HasStoreID(item) && storeEntry.State == StoreItemState.Stored)
				{
                    hadHiddenItem = hadHiddenItem || storeEntry.Hidden;
                    OnPurchaseItem(storeEntry.entryIndex, Billing.PurchaseResult.Owned);
                    storeEntry.Install(false);
					break;
				}
			}
		}

        // Listeners are notified once per batch, not per item.
        if (OnSomethingChanged != null)
			OnSomethingChanged();
        
        // Setting the flag makes LoadStorePrefs rebuild the tabs instead of returning early, so
        // the rebuild is done before OnHiddenItemRestored listeners run.
        if (hadHiddenItem)
        {
            updateStorePrefs = true;
            LoadStorePrefs();
            if (OnHiddenItemRestored != null)
                OnHiddenItemRestored();
        }
	}

	/// <summary>
	/// Must run before Init. The three handlers subscribed here are removed again by Clear.
	/// </summary>
	public void InitBilling()
	{
        _billing = Billing.Instance;

        if (StoreKey != null)
        {
            var key = StoreKey();
            if (!string.IsNullOrEmpty(key))
            {
                _billing.InitGoogle(key);
            }
        }

        _billing.onBillingItemUpdated += OnDetailsUpdated;
        _billing.onPurchaseResult += OnPurchaseItem;
        _billing.onRestoredItems += OnRestoredItems;
	}

	/// <summary>
	/// The catalog is parsed first so that the detail request, the restore and the version check
	/// all see every entry. UpdateStore only starts a download; new prefs take effect at the next
	/// LoadStorePrefs.
	/// </summary>
	public void Init()
	{
        ParseJSONStore(Path.Combine(Application.streamingAssetsPath, Path.Combine("Store", TuneStore.StoreFileName)));

        _billing.getItemDetail(TotalStoreString);

	    UpdateStore();
		_billing.restoreItems();

        CheckContentVersion();
	}

    /// <summary>
    /// The last seen version is kept per inappID under the key inappID + "_v", defaulting to 1.
    /// Example: stored 1, Version 2 and LoadedSize 5 uninstall the entry, mark PrevInstalled and
    /// set shouldUpdateProduct. The key is then rewritten, so the next launch does not repeat this.
    /// </summary>
    private void CheckContentVersion()
    {
        foreach (StoreEntry se in storeEntries)
        {
            string oldVersionPrefsKey = se.inappID + "_v";
            int oldVersion = PlayerPrefs.GetInt(oldVersionPrefsKey, 1);
            if (se.ShouldMoveFiles)
            {
                se.UninstallOlderFiles();
            }
            if (oldVersion < se.Version && se.LoadedSize>0)
            {
                se.Uninstall(false);
                se.PrevInstalled = true;
                shouldUpdateProduct = true;
            }
            PlayerPrefs.SetInt(oldVersionPrefsKey, se.Version);
        }
    }
    
    /// <summary>
    /// Joins the non-empty storeStrings of all entries with single spaces. Example: "a b", "" and
    /// "c" give "a b c".
    /// </summary>
    public string TotalStoreString
    {
        get
        {
            string result = string.Empty;

            foreach (var storeEntry in storeEntries)
            {
                string str = storeEntry.storeStrings;
                if (!string.IsNullOrEmpty(str))
                {
                    if (!string.IsNullOrEmpty(result))
                    {
                        result += " ";
                    }
                    result += str;
                }
            }

            return result;
        }
    }
    
    /// <summary>
    /// Checks the first entry with this inappID. An unknown inappID returns true.
    /// </summary>
    public bool ItemBought(string inappID)
    {
        foreach (var storeEntry in storeEntries)
        {
            if (storeEntry.inappID == inappID)
            {
                return storeEntry.State != StoreItemState.Stored;
            }
        }
        return true;
    }

    /// <summary>
    /// An unknown inappID also returns true here.
    /// </summary>
    public bool ItemInstalled(string inappID)
    {
        foreach (var storeEntry in storeEntries)
        {
            if (storeEntry.inappID == inappID)
            {
                return storeEntry.State == StoreItemState.Installed;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns early if the file is not a JSON object. The non-generic dictionary indexer yields
    /// null for a missing "StoreItems", which also ends the parse.
    /// </summary>
    void ParseJSONStore(string path)
    {
        string store_content = Utils.LoadTextFromStreamingAssets(path);
        
        IDictionary storeJSON = MiniJSON.Json.Deserialize(store_content) as Dictionary<string, object>;
        
        if (storeJSON == null) return;
        
        IList storeItems = storeJSON["StoreItems"] as List<object>;

        if (storeItems == null) return;

        foreach (IDictionary item in storeItems)
        {
            AddStoreEntry(item, -1);
        }

        // Object links are made only after every item is added, because a child placeholder may be
        // replaced by a later top-level item.
        foreach(StoreEntry se in storeEntries)
        {
            if (indexPathToChildrenIndeces.ContainsKey(se.entryIndex))
            {
                foreach(int seChildIndex in indexPathToChildrenIndeces[se.entryIndex])
                {
                    se.AddChild(storeEntries[seChildIndex]);
                    storeEntries[seChildIndex].Parent = se;
                }
            }
        }
        
        foreach(StoreEntry se in storeEntries)
        {
            se.LoadState();
        }
        
        InternetChecker.Instance.ForceCheck();
    }

    /// <summary>
    /// Returns early unless the file is a JSON object with a "Tabs" key. Tabs are added in JSON
    /// order, so a tab's index is its position in that array.
    /// </summary>
    void ParseJSONStorePrefs(string path)
    {
        string prefs_content = File.ReadAllText(path);
        
        IDictionary prefsJSON = MiniJSON.Json.Deserialize(prefs_content) as Dictionary<string, object>;
        
        if (prefsJSON == null) return;
        
        if (!prefsJSON.Contains("Tabs")) return;

        IList tabs = prefsJSON["Tabs"] as List<object>;

        foreach (IDictionary tab in tabs)
        {
            string title = tab["title"] as string;
            int tab_index = AddTab(title);

            if (tab.Contains("banner"))
            {
                string b_id = tab["banner"] as string;
                // GetEntryIndexByInAppID returns -1 for an unknown ID, which is logged and
                // skipped.
                int banner_id = GetEntryIndexByInAppID(b_id);
                if (banner_id == -1)
                {
                    Debug.LogError("Not found banner id = " + b_id + " for tab " + title);
                }
                else
                {
                    tabBanners[tab_index] = banner_id;
                    storeEntries[banner_id].tabIndex = tab_index;
                }
            }

            if (tab.Contains("items"))
            {
                IList items = tab["items"] as List<object>;

                foreach (string item in items)
                {
                    int i_id = GetEntryIndexByInAppID(item);
                    if (i_id == -1)
                    {
                        Debug.LogError("Not found item id = " + item + " for tab " + title);
                    }
                    else if (!storeEntries[i_id].Hidden)
                    {
                        tabItems[tab_index].Add(i_id);
                        storeEntries[i_id].tabIndex = tab_index;
                    }
                }
            }
        }

        // "images" and "videos" map an inappID to a tag string; unknown IDs are ignored.
        if (prefsJSON.Contains("images"))
        {
            Dictionary<string, object> images = prefsJSON["images"] as Dictionary<string, object>;
            foreach (var imageData in images)
            {
                StoreEntry se = GetStoreEntryByInAppID(imageData.Key);
                if (se != null) se.ImageTag = imageData.Value as string;
            }
        }

        if (prefsJSON.Contains("videos"))
        {
            Dictionary<string, object> videos = prefsJSON["videos"] as Dictionary<string, object>;
            foreach (var videoData in videos)
            {
                StoreEntry se = GetStoreEntryByInAppID(videoData.Key);
                if (se != null) se.VideoTag = videoData.Value as string;
            }
        }
        
        // Each flag defaults to true when absent. Present values count as true only when they
        // equal 1.
        if (prefsJSON.Contains("removeEnabled")) RemoveEnabled = Convert.ToInt16(prefsJSON["removeEnabled"]) == 1;
		else RemoveEnabled = true;
		
		if (prefsJSON.Contains("autoResume")) AutoResume = Convert.ToInt16(prefsJSON["autoResume"]) == 1;
		else AutoResume = true;
		
		if (prefsJSON.Contains("packProgressEnabled")) PackProgressEnabled = Convert.ToInt16(prefsJSON["packProgressEnabled"]) == 1;
        else PackProgressEnabled = true;
        
        Color aColor = StoreHelper.ToColor(prefsJSON["baseColor"]);
        Color aBundleColor = StoreHelper.ToColor(prefsJSON["bundleColor"]);
        
        // Every entry is reset before the per-item lists below are applied. Prefs can be reloaded,
        // so without this an entry dropped from a list would keep the earlier load's border,
        // bubble or sale.
        foreach (StoreEntry se in storeEntries)
        {
            se.color = aColor;
            se.bundleColor = aBundleColor;
            se.bordersEnabled = false;
            se.bubbleType = BubbleType.None;
            se.activeStoreIDIndex = 0;
        }

        // Stays null when the prefs omit it.
        if (prefsJSON.Contains("interfaceColorUnlock"))
        {
            interfaceColorUnlock = StoreHelper.ToColor(prefsJSON["interfaceColorUnlock"]);
        }
        else
        {
            interfaceColorUnlock = null;
        }
        if (prefsJSON.Contains("interfaceColorShop"))
        {
            interfaceColorShop = StoreHelper.ToColor(prefsJSON["interfaceColorShop"]);
        }
        else
        {
            interfaceColorShop = null;
        }
        
        // Each group's color overrides the base color for the listed inappIDs.
        IList colors = prefsJSON["colors"] as List<object>;

		if (colors != null)
		{
	        foreach (IDictionary color in colors)
	        {
	            Color cur_color = StoreHelper.ToColor(color["color"]);
	
	            IList inappIDs = color["inappIDs"] as List<object>;
	
	            foreach (string inappID in inappIDs)
	            {
	                int index = GetEntryIndexByInAppID(inappID);
	                if (index != -1)
	                {
	                    storeEntries[index].color = cur_color;
	                }
	            }
	        }
		}
        
        IList borders = prefsJSON["bordersEnabled"] as List<object>;

		if (borders != null)
		{
	        foreach (string inappID in borders)
	        {
				int index = GetEntryIndexByInAppID(inappID);
				if (index != -1)
				{
					storeEntries[index].bordersEnabled = true;
				}
	        }
		}

        // A type of "Star" gives BubbleType.Star; any other type, including null, gives Band.
        IList bubbles = prefsJSON["bubbles"] as List<object>;

		if (bubbles != null)
		{
	        foreach (IDictionary bubble in bubbles)
	        {
	            string inappID = bubble["inappID"] as string;
	            string type = bubble["type"] as string;
                string bubbleText = bubble["text"] as string;
                
                int index = GetEntryIndexByInAppID(inappID);
				if (index != -1)
				{
                    storeEntries[index].bubbleText = bubbleText;
					storeEntries[index].bubbleType = (type == "Star" ? BubbleType.Star : BubbleType.Band);
				}
	        }
		}
        
        // Listed entries switch to their second store ID, so their sale price is shown. Example:
        // storeIDs ["a","a_sale"] makes "a_sale" active.
        IList sales = prefsJSON["sales"] as List<object>;

        if (sales != null)
        {
            foreach (string sale in sales)
            {
                int index = GetEntryIndexByInAppID(sale);
                if (index != -1)
                {
                    storeEntries[index].activeStoreIDIndex = 1;
                }
            }
        }

        if (prefsJSON.Contains("unlocks"))
        {
            IList unlocks = prefsJSON["unlocks"] as List<object>;

            foreach (IDictionary unlock in unlocks)
            {
                string inappID = unlock["inappID"] as string;
                string mode = unlock["mode"] as string;
                // "twitter", "subscribe" and "facebook" map to their modes; any other value gives
                // Buy.
                UnlockMode uMode = (mode == "twitter" ? UnlockMode.Twitter : (mode == "subscribe" ? UnlockMode.Subscribe : (mode == "facebook" ? UnlockMode.Facebook : UnlockMode.Buy)));

                int index = GetEntryIndexByInAppID(inappID);
                if (index != -1)
                {
                    storeEntries[index].unlockMode = uMode;
                }
            }
        }

        // A value of 1 makes every entry free; any other value makes every entry not free. The
        // field is set directly, bypassing the MakeAllItemsFree setter.
        if (prefsJSON.Contains("AppOfTheDay"))
        {
            int aod = Convert.ToInt32(prefsJSON["AppOfTheDay"]);
            foreach (var storeEntry in storeEntries)
            {
                storeEntry.IsFree = aod == 1;
                Debug.Log("StoreEntry "+storeEntry.inappID+" is free");
            }
            makeAllItemsFree = aod == 1;
        }
    }

    /// <summary>
    /// Deletes the file if it is not a JSON object or has no "Tabs" list. A missing file is left
    /// alone. After a deletion, LoadStorePrefs copies the bundled prefs and UpdateStore keeps the
    /// current ones.
    /// </summary>
    private void CheckStorePrefs(string prefsPath)
    {
        var shouldDeletePrefs = false;
        if (File.Exists(prefsPath))
        {
            string prefs_content = File.ReadAllText(prefsPath);

            IDictionary prefsJSON = MiniJSON.Json.Deserialize(prefs_content) as Dictionary<string, object>;
            if (prefsJSON == null)
            {
                //Something wrong with StorePrefs - it will be deleted
                shouldDeletePrefs = true;
            }
            if (prefsJSON != null)
            {
                IList tabs = prefsJSON["Tabs"] as List<object>;
                if (tabs == null)
                {
                    //Something wrong with tabs info (new format) - StorePrefs will be deleted
                    shouldDeletePrefs = true;
                }
            }
        }
        if (shouldDeletePrefs)
        {
            File.Delete(prefsPath);
        }
    }

	/// <summary>
	/// Does nothing unless updateStorePrefs is set. Otherwise it validates the cached prefs, copies
	/// the bundled file when none is left, and clears the flag. It then empties all tab state
	/// before parsing, so tabs are rebuilt rather than appended.
	/// </summary>
	public void LoadStorePrefs()
    {
        Debug.Log("Load Store Prefs");
	    if (!updateStorePrefs)
	    {
            Debug.Log("Load Store Prefs returned with no update");
	        return;
	    }
	    

        string prefsPath = Path.Combine(StoreDir(), TuneStore.StorePrefsName);
        //Delete or correct prefs after new store update (else it can crash on app launching)
	    CheckStorePrefs(prefsPath);
	    
		if (!File.Exists(prefsPath))
		{
            StoreHelper.CopyFileFromStreamingAssets(Path.Combine("Store", TuneStore.StorePrefsName), prefsPath);
		}
		
		updateStorePrefs = false;

        foreach (var tabItem in tabItems)
        {
            tabItem.Clear();
        }
        tabItems.Clear();
        
        tabBanners.Clear();
        tabTitles.Clear();

        // Entries left out of every tab in the new prefs keep -1.
        foreach(var se in storeEntries)
        {
            se.tabIndex = -1;
        }

        ParseJSONStorePrefs(prefsPath);
    }

    /// <summary>
    /// Returns the new tab's index. Example: the third call returns 2.
    /// </summary>
    private int AddTab(string title)
    {
        tabItems.Add(new List<int>());
        tabBanners.Add(-1);
        tabTitles.Add(title);
        return tabItems.Count - 1;
    }

    public string GetTabTitle(int i)
    {
        return tabTitles[i];
    }

    public int GetTabCount()
    {
        return tabItems.Count;
    }

	/// <summary>
	/// Appends tabCount empty item lists after any existing tabs, without adding titles or banners.
	/// </summary>
	public void SetTabCount(int tabCount)
	{
		for (int i=0; i<tabCount; i++)
		{
		    tabItems.Add(new List<int>());
		}
	}

	/// <summary>
	/// Every tab has a single section.
	/// </summary>
	public int GetSectionsCount(int tabIndex)
	{
        return 1;
	}

	public int GetItemsCount(int tabIndex, int section)
	{
		return tabItems[tabIndex].Count;
	}

	/// <summary>
	/// A section of -1 asks for the tab's banner, where only index 0 is valid. Out-of-range
	/// requests return null. Missing prices are fetched lazily: the active store ID's price, plus
	/// the base price at index 0 when a sale ID is active.
	/// </summary>
	public StoreEntry GetStoreItem(int tabIndex, int section, int index)
	{
        var i = section != -1 ? GetStoreEntryIndex(tabIndex, section, index) : GetBannerStoreEntryIndex(tabIndex, index);
        if (i == -1) return null;

	    if (!storeEntries[i].SellPriceAvailable)
	        _billing.getItemDetail(storeEntries[i].storeIDs[storeEntries[i].activeStoreIDIndex]);

        if (storeEntries[i].activeStoreIDIndex != 0)
            if (!storeEntries[i].BasePriceAvailable)
                _billing.getItemDetail(storeEntries[i].storeIDs[0]);
        
        return storeEntries[i];
	}
    
    public StoreEntry GetStoreEntryByIndex(int index)
    {
        return storeEntries[index];
    }
    
    public int GetEntryIndexByInAppID(string inappID)
    {
        for (int index = 0; index < storeEntries.Count; ++index)
        {
            if (storeEntries[index].inappID == inappID)
            {
                return index;
            }
        }
        return -1;
    }

    public StoreEntry GetStoreEntryByInAppID(string inappID)
    {
        for (int index = 0; index < storeEntries.Count; ++index)
        {
            if (storeEntries[index].inappID == inappID)
            {
                return storeEntries[index];
            }
        }
        return null;
    }

	/// <summary>
	/// The section argument is ignored; only upper bounds are checked.
	/// </summary>
	private int GetStoreEntryIndex(int tabIndex, int section, int index)
	{
	    if (tabIndex >= tabItems.Count || index >= tabItems[tabIndex].Count) return -1;

	    return tabItems[tabIndex][index];
	}
    
    /// <summary>
    /// Returns the banner entry index, or -1 when the tab has no banner, which GetStoreItem turns
    /// into null.
    /// </summary>
    private int GetBannerStoreEntryIndex(int tabIndex, int index)
    {
        if (tabIndex >= tabItems.Count || index >= 1) return -1;

        return tabBanners[tabIndex];
    }

    private void HandleOnItemOpen(string obj)
    {
        if (OnItemOpen != null)
        {
            OnItemOpen(obj);
        }
    }

    /// <summary>
    /// Always appends, without checking for an existing inappID. It gives the entry one store ID
    /// with an empty price slot, requests its details and applies the global free and unlock flags.
    /// It adds no children map key and no OnItemOpen subscription.
    /// </summary>
    public StoreEntry AddStoreEntry(string inapp_id, string store_id)
    {
        StoreEntry se = new StoreEntry(inapp_id);
		se.storeIDs.Add(store_id);
		se.prices.Add(string.Empty);
		se.activeStoreIDIndex = 0;
        storeEntries.Add(se);
        se.entryIndex = storeEntries.Count - 1;
        
        se.RequestDetails();

		if (makeAllItemsFree)
			se.IsFree = true;

        if (disableUnlockAllItems)
            se.unlockMode = UnlockMode.Buy;

        return se;
    }

	/// <summary>
	/// An entry with the same inappID is replaced in place, keeping its index and parentIndex so
	/// stored indexes stay valid. Such an entry is usually a placeholder created when a bundle
	/// listed it as a child. Children not yet known get placeholders. Example: "pack" at 0 lists
	/// unseen "a" and "b", creating slots 1 and 2; a later top-level "a" replaces slot 1 with
	/// parentIndex 0.
	/// </summary>
	public void AddStoreEntry(IDictionary json, int tabIndex)
	{
        IList children = json["children"] as List<object>;
        int childrenATM = children != null ? children.Count : 0;
        
		StoreEntry se = new StoreEntry(json);
        se.tabIndex = tabIndex;
		se.OnItemOpen += HandleOnItemOpen;

		if (makeAllItemsFree)
			se.IsFree = true;

        if (disableUnlockAllItems)
            se.unlockMode = UnlockMode.Buy;

        int storeIndex = -1;
		for (int i = 0; i < storeEntries.Count && storeIndex == -1; i ++)
		{
            if (storeEntries[i].inappID == se.inappID)
            {
                se.parentIndex = storeEntries[i].parentIndex;

                // A slot created as a child has its parentIndex set; an inappID listed twice at top
                // level has none. A child whose parent is already bought starts as bought, so it is
                // never offered for sale on its own.
                if (se.parentIndex != -1 && storeEntries[se.parentIndex].State != StoreItemState.Stored)
                {
                    se.State = StoreItemState.StoreItemBought;
                }

                storeEntries[i] = se;
                storeIndex = i;
            }
		}

        if (storeIndex == -1)
        {
            se.parentIndex = -1;
            storeIndex = storeEntries.Count;
            storeEntries.Add(se);
        }

        if (tabIndex != -1)
        {
            // se.tabIndex equals tabIndex here, set above.
            tabItems[se.tabIndex].Add(storeIndex);
        }

        se.entryIndex = storeIndex;

        List<int> childrenIndeces = new List<int>(childrenATM);
        
        if (children != null)
        {
            foreach (string childInappID in children)
            {
                int storeChildIndex = -1;
                for (int i = 0; i < storeEntries.Count && storeChildIndex == -1; i++)
                {
                    if (storeEntries[i].inappID == childInappID)
                    {
                        storeChildIndex = i;
                        break;
                    }
                }
                if (storeChildIndex == -1)
                {
                    storeChildIndex = storeEntries.Count;
                    StoreEntry seChild = new StoreEntry(childInappID);
                    
                    storeEntries.Add(seChild);
                }
                // A child listed under several parents keeps the last one.
                storeEntries[storeChildIndex].parentIndex = storeIndex;
                storeEntries[storeChildIndex].entryIndex = storeChildIndex;
                storeEntries[storeChildIndex].tabIndex = tabIndex;

                childrenIndeces.Add(storeChildIndex);
            }
        }


        // The key already exists only when the same inappID is parsed twice with children; the
        // later list replaces the earlier one.
        if (indexPathToChildrenIndeces.ContainsKey(storeIndex))
        {
            Debug.LogError("Something WRONG happened in store!");
            indexPathToChildrenIndeces[storeIndex] = childrenIndeces;
        }
        else
        {
            indexPathToChildrenIndeces.Add(storeIndex, childrenIndeces);
        }
    }

	/// <summary>
	/// Lives under the temporary cache path and is created on first use.
	/// </summary>
	private static string StoreDir()
    {
        string dest_path = Path.Combine(Application.temporaryCachePath, "Store");
        if (!Directory.Exists(dest_path))
        {
            Directory.CreateDirectory(dest_path);
        }
        return dest_path;
    }

    /// <summary>
    /// The prefs are downloaded to a "_t" file and validated before they replace the cached copy,
    /// so a broken download never overwrites working prefs. The callback only swaps files and sets
    /// the flag; the next LoadStorePrefs parses them.
    /// </summary>
    public void UpdateStore()
    {
        Evrerel.Dispatcher.EnsureDispatcher();

        string json_url = TuneStore.StoreServerURL + TuneStore.StorePrefsName;

        string json_path = Path.Combine(StoreDir(), TuneStore.StorePrefsName);
        string json_download_path = Path.Combine(StoreDir(), TuneStore.StorePrefsName + "_t");

        DownloadFile.LoadWithDate(new Uri(json_url), json_download_path, delegate(DownloadFile.DownloadStatus status) {
            Debug.Log("JSON downloaded with status " + status);
            if (status == DownloadFile.DownloadStatus.Complete)
            {
                Debug.Log("StorePrefs loaded to " + json_download_path);

                // Check downloaded prefs json
                CheckStorePrefs(json_download_path);

                // Validation deleted the download, so the current prefs are kept.
                if (!File.Exists(json_download_path)) return;

                if (File.Exists(json_path)) File.Delete(json_path);

                File.Copy(json_download_path, json_path);
                updateStorePrefs = true;
            }
        }, false);
    }
    
    /// <summary>
    /// Runs whenever the internet checker reports a connection, installing each entry still in
    /// StoreItemBought.
    /// </summary>
    private void InternetConnectionExists()
    {
        foreach (var storeEntry in storeEntries)
        {
            if (storeEntry.State == StoreItemState.StoreItemBought)
            {
                storeEntry.Install(false);
            }
        }
    }

    public bool UnsupportedByDevice(string identificator)
    {
        return false;
    }
    
    /// <summary>
    /// Unsubscribes every entry and the billing handlers and empties the entry list. Tabs and the
    /// children map are left as they are.
    /// </summary>
    public void Clear()
    {
        foreach (var se in storeEntries)
        {
            se.OnItemOpen -= HandleOnItemOpen;
        }
        storeEntries.Clear();
        _billing.onBillingItemUpdated -= OnDetailsUpdated;
        _billing.onPurchaseResult -= OnPurchaseItem;
        _billing.onRestoredItems -= OnRestoredItems;
    }

    public void ShareFromStore(string inappID)
    {
        Debug.Log("ShareFromStore " + inappID);

        if (ShareFromStoreAction != null)
        {
            ShareFromStoreAction(inappID);
        }
    }

    /// <summary>
    /// Runs only once the object is collected; the singleton stays referenced by _instance.
    /// </summary>
    ~StoreProvider()
    {
        Clear();
        instanceCounter--;
    }
}
