/*
 * Models one purchasable store item built from a JSON dictionary. It tracks purchase state,
 * prices, downloadable files and child items, and saves state and flags in PlayerPrefs under keys
 * derived from inappID. Every state change goes through the State setter, which derives the action
 * button state, saves the state, raises events and tells the parent, so a bundle recomputes its
 * own state and progress from its children. Installing downloads files one at a time through
 * RemoteFileLoader, and each completed file starts the next. Once every size matches, a first file
 * ending in .zip is extracted on ThreadedExtractor before the item becomes Installed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System.Linq;

public class StoreEntry {
	public string title; 
	public string description;
	public string inappID;
	public List<string> storeIDs;
	/// <summary>
	/// One price string per store ID, at the same index. Slots start empty and are filled by
	/// SetPrice; an empty string means the price is not known yet.
	/// </summary>
	public List<string> prices; 
	public List<string> files;
	/// <summary>
	/// Set by the owner of a bundle. Children call ChildProgressChanged and ChildStateChanged on
	/// it, so updates climb the chain up to the root.
	/// </summary>
	StoreEntry _parent;

	/// <summary>
	/// Sum of the target sizes from JSON. It is only reported by DataSize when the entry has no
	/// children.
	/// </summary>
	public long dataSize;
	/// <summary>
	/// loadedSizes and targetSizes run parallel to files. A file counts as loaded only when its
	/// loaded size equals its target exactly.
	/// </summary>
	public List<long> loadedSizes;
	public List<long> targetSizes;

	public bool canOpen;
	bool _hidden;
	/// <summary>
	/// Saved under inappID + "_upd". It is set when installed content is found incomplete or older
	/// files are removed, and cleared by Install.
	/// </summary>
	public bool _prevInstalled = false;
	public StoreEntry Parent { get { return _parent; } set { _parent = value; } }
	public bool PrevInstalled { 
		get { return _prevInstalled; }
		set {
			_prevInstalled = value;
			PlayerPrefs.SetInt(inappID + "_upd", _prevInstalled ? 1 : 0);
			PlayerPrefs.Save();
		}
	}

	bool _extractInProgress = false;

	int FilesCount { get { return files == null ? 0 : files.Count; } }
	
	bool HasFiles { get { return FilesCount > 0; } }
	
	string FirstFile { get { return FilesCount > 0 ? files[0] : null; } }
	
	/// <summary>
	/// Only the first file decides whether extraction is needed, and extraction always reads
	/// files[0].
	/// </summary>
	bool NeedsExtract  { get { return FirstFile != null && FirstFile.EndsWith(".zip"); } }
	
	bool ExtractInProgress { get { return _extractInProgress; }}
	
	/// <summary>
	/// Index of the first file whose loaded size differs from its target, or FilesCount when all
	/// match. For example, loaded [100, 40] against target [100, 80] gives 1.
	/// </summary>
	int FileToLoad {
		get {
			for (int i = 0; i < FilesCount; i++) {
				if (loadedSizes[i] != targetSizes[i]) return i;
			}
			return FilesCount;
		}
	}
	
	/// <summary>
	/// Selects which store ID is bought and which price SellPrice shows. Index 0 is treated as the
	/// base price.
	/// </summary>
	public int activeStoreIDIndex = 0;
	public List<StoreEntry> children = new List<StoreEntry>();
	public bool HasChildren { get { return children != null && children.Count > 0; } }
	
	public string textureName;
	/// <summary>
	/// Falls back to inappID when no tag, or an empty one, was set. VideoTag works the same way.
	/// </summary>
	public string ImageTag { get {
			return !string.IsNullOrEmpty(imageTag) ? imageTag : inappID;
		} set {
			imageTag = value;
		} }
	
	public string VideoTag { get {
			return !string.IsNullOrEmpty(videoTag) ? videoTag : inappID;
		} set {
			videoTag = value;
		} }
	
	string imageTag;
	string videoTag;

	public int parentIndex;
	public int tabIndex;
	
	/// <summary>
	/// The JSON hidden flag only applies while the item has not been bought.
	/// </summary>
	public bool Hidden { get { return _hidden && State == StoreItemState.Stored; } }
	public bool enabled;
	public int entryIndex;
	public bool IsFree;
	
	private void LoadUserPaused() {
		// A missing key reads as 0, so a new item starts unpaused.
		_isUserPaused = PlayerPrefs.GetInt(inappID + "_userPaused");
	}
	
	/// <summary>
	/// A value of 1 means the user paused. While it is 1, a non-manual Install returns without
	/// doing anything. Every set is saved at once.
	/// </summary>
	public int IsUserPaused {
		get { 
			return _isUserPaused;
		}
		set {
			_isUserPaused = value;
			PlayerPrefs.SetInt(inappID + "_userPaused", _isUserPaused);
			PlayerPrefs.Save();
		}
	}
	
	int _isUserPaused;
	
	public int bannerCount;
	public int bannerIndex;
	public bool bordersEnabled;
	public Color color;
	public Color bundleColor;
	
	StoreItemState _state;
	StoreActionButtonState _buttonState;

	public BubbleType bubbleType;
	public string bubbleText = string.Empty;

	public UnlockMode unlockMode;
    /// <summary>
    /// Every constructor increments this counter and the finalizer decrements it, so it only drops
    /// after garbage collection.
    /// </summary>
    public static int instanceCounter = 0;

	public event Action<StoreEntry> StateChanged;
	public event Action<StoreEntry, float> ProgressChanged;
	public event Action<StoreEntry> BasePriceChanged;
	public event Action<StoreEntry> SellPriceChanged;
	public event Action<string> OnItemOpen;

	/// <summary>
	/// Restores the saved state and fixes it against what is on disk. A bought item with no files
	/// and no children becomes Installed, since there is nothing to download. An Installed item
	/// whose content is no longer complete drops back to bought. It is then marked paused and
	/// previously installed, and a product update is flagged. This only affects children already
	/// added.
	/// </summary>
	public void LoadState() {
		var state = (StoreItemState)PlayerPrefs.GetInt(this.inappID);
		if (!HasFiles && state == StoreItemState.StoreItemBought && !HasChildren)
		{
			state = StoreItemState.Installed;
		}
		else if (state == StoreItemState.Installed && !ContentDownloaded)
		{
			state = StoreItemState.StoreItemBought;
			Progress = CalculateProgress();
			IsUserPaused = 1;
			PrevInstalled = true;
			StoreProvider.Instance.shouldUpdateProduct = true;

			// Stored children of such an item are also paused, so they do not start downloading on
			// their own.
			foreach (var child in children)
			{
				if (child.State == StoreItemState.Stored)
				{
					child.IsUserPaused = 1;
					child.State = StoreItemState.StoreItemBought;
				}
			}
        }

		// Buying a bundle buys its parts, so still-Stored children move to bought whenever this
		// item is not Stored.
		if (state != StoreItemState.Stored) {
			foreach (var child in children) {
				if (child.State == StoreItemState.Stored) {
					child.State = StoreItemState.StoreItemBought;
				}
			}
		}

		// Assigned last through the setter. A bought value whose content is already complete ends
		// up Installed there.
		State = state;
	}
	
	public void AddChild(StoreEntry childEntry)
	{
		if (children == null) children = new List<StoreEntry>();
		children.Add (childEntry);
		// DataSize and LoadedSize switch to child sums once children exist, so progress has to be
		// recomputed.
		Progress = CalculateProgress();
	}
	
	/// <summary>
	/// Loaded bytes divided by total bytes; 30 of 120 gives 0.25. A total of zero returns 0 instead
	/// of dividing.
	/// </summary>
	float CalculateProgress() {
		long fullSize = DataSize;
		if (fullSize == 0) return 0;
		return (float)LoadedSize / (float)fullSize;
	}
	
	public void RequestDetails() {
		for (int i = 0; i < storeIDs.Count; i++) {
			Billing.Instance.getItemDetail(storeIDs[i]);
		}
	}
	
	/// <summary>
	/// Joins the non-empty store IDs with single spaces, so ["a", "", "b"] gives "a b".
	/// </summary>
	public string storeStrings {
		get {
			string result = string.Empty;
			foreach (string id in storeIDs) {
				if (!string.IsNullOrEmpty(id)) {
					if (!string.IsNullOrEmpty(result))
						result += " ";
					result += id;
				}
			}
			return result;
		}
	}
	
	/// <summary>
	/// Disabled and free items return localized text here, so they always count as available.
	/// </summary>
	public bool BasePriceAvailable { get { return BasePrice != string.Empty; } }
	
	public bool SellPriceAvailable { get { return SellPrice != string.Empty; } }
	
	/// <summary>
	/// A price counts as free when it contains at least one digit and every digit is zero. "0.00"
	/// becomes the localized Free text. A string with no digits stays unchanged, and "0.99" stays
	/// too, because the loop stops at the first non-zero digit.
	/// </summary>
	public void SetPrice(int index, string newPrice) {
		bool isFree = true;
		bool hasNumbers = false;
		for (int i = 0; i < newPrice.Length; ++i) {
			if (char.IsDigit(newPrice[i])) {
				hasNumbers = true;
				if (newPrice[i] != '0') {
					isFree = false;
					break;
				}
			}
		}
		
		if (isFree && hasNumbers) {
			newPrice = "Free".Localize("store");
		}
		prices[index] = newPrice;
		// SellPriceChanged fires for the active index. BasePriceChanged fires for index 0 only
		// when the active index differs, because otherwise the first event already covers it.
		if (index == activeStoreIDIndex && SellPriceChanged != null)
			SellPriceChanged(this);
		if (index == 0 && activeStoreIDIndex != 0 && BasePriceChanged != null)
			BasePriceChanged(this);
	}
	
	public string SellPrice {
		get {
			if (!enabled) {
				return "COMING_SOON".Localize("store");
			}
			if (IsFree)
				return "Free".Localize("store");
			
			// An out-of-range active index is reset to 0 for good, so this getter can change the
			// field.
			if (activeStoreIDIndex >= prices.Count)
				activeStoreIDIndex = 0;
			return prices[activeStoreIDIndex];
		}
	}
	
	public string BasePrice {
		get {
			if (!enabled) {
				return "COMING_SOON".Localize("store");
			}
			if (IsFree)
				return "Free".Localize("store");
			return prices[0];
		}
	}

	float _progress = 0;
	/// <summary>
	/// Every set raises ProgressChanged and makes the parent recompute its progress from its
	/// children, even when the value is unchanged.
	/// </summary>
	public float Progress {
		get {
			return _progress;
		}
		set {
			_progress = value;
			if (ProgressChanged != null)
				ProgressChanged(this, _progress);
			if (Parent != null)
				Parent.ChildProgressChanged();
		}
	}
	
	/// <summary>
	/// Derives the button state from the new state. Stored gives Buy. Bought becomes Installed when
	/// the content is complete, otherwise it shows Pause. Installed gives Open. Other states leave
	/// the button as it was. The value is then saved, the current progress is re-sent, StateChanged
	/// fires and the parent re-evaluates.
	/// </summary>
	public StoreItemState State {
		get {
			return _state;
		}
		set {
			Debug.Log("StoreEntry " + title + " state " + _state + " -> " + value);
			_state = value;
			
			if (_state == StoreItemState.Stored)
				_buttonState = StoreActionButtonState.Buy;

			if (_state == StoreItemState.StoreItemBought) {
				if (ContentDownloaded) {
					_state = StoreItemState.Installed;
				} else {
					_buttonState = StoreActionButtonState.Pause;
				}
			}
			
			if (_state == StoreItemState.Installed)
				_buttonState = StoreActionButtonState.Open;
			
			PlayerPrefs.SetInt(inappID, (int)_state);
			
			if (ProgressChanged != null)
				ProgressChanged(this, Progress);
			
			if (StateChanged != null)
				StateChanged(this);
			
			if (Parent != null)
				Parent.ChildStateChanged();
		}
	}
	
	/// <summary>
	/// Raises the same notifications as State but is not saved. LoadState and the State setter
	/// rebuild it.
	/// </summary>
	public StoreActionButtonState ButtonState {
		get {
			return _buttonState;
		}
		set {
			_buttonState = value;
			if (StateChanged != null)
				StateChanged(this);
			if (Parent != null)
				Parent.ChildStateChanged();
		}
	}
	
	public bool BorderEnabled { get { return bordersEnabled; } }
	public Color ItemColor { get { return color; } }
	public Color BundleColor { get { return bundleColor; } }
	public UnlockMode UnlockMode { get { return unlockMode; } }
	
	/// <summary>
	/// Expects inappID, storeIDs, enabled and bannerCount in the JSON; canOpen, hidden, files,
	/// title and unlockMode are optional.
	/// </summary>
	public StoreEntry(System.Collections.IDictionary json) {
        ++instanceCounter;
		
		inappID  = json["inappID"] as string;
		
		title = json["title"] as string;
		if (title == null) {
			title = inappID + "_title";
		}
		title = title.Localize("store");
		
		
		// Every store ID entry is cast to string.
		storeIDs = (json["storeIDs"] as List<object>).Cast<string>().ToList();

		if (json.Contains("canOpen")) {
			canOpen = Convert.ToInt16(json["canOpen"]) == 1;
		}
		
		if (json.Contains("hidden")) {
			_hidden = Convert.ToInt16(json["hidden"]) == 1;
		}

		activeStoreIDIndex = 0;
		// One empty slot per store ID, so SetPrice indices line up with storeIDs.
		prices = new List<string>(storeIDs.Count);
		
		for (int i = 0; i < storeIDs.Count; ++i) {
			prices.Add(string.Empty);
		}
		
		if (json.Contains("files")) {
			IList files = json["files"] as List<object>;
			this.files = new List<string>();
			targetSizes = new List<long>();
			loadedSizes = new List<long>();
			// Each file entry supplies a filesize and a filename.
			foreach (IDictionary item in files) {
				targetSizes.Add(Convert.ToInt32(item["filesize"]));
				this.files.Add(item["filename"] as string);
				loadedSizes.Add(0);
			}
			
			// Subscribes to loader file creation. When a file is created for one of this item's
			// paths, OnCreatedRemoteFile registers the progress and completion handlers for it.
			RemoteFileLoader.RemoteFileAdded += OnCreatedRemoteFile;
			
			// Files already on disk, partial or complete, seed loadedSizes. A download then
			// resumes from them and progress reflects them.
			for (int i = 0; i < FilesCount; ++i) {
				string savePath = GetDataPath(i);
				if (File.Exists(savePath)) {
					string url = GetDataURL(i);
					loadedSizes[i] = new System.IO.FileInfo(savePath).Length;
				}
			}
			dataSize = targetSizes.Sum();
		}
		
		if (json.Contains("unlockMode")) {
			var mode = json["unlockMode"] as string;
			// Any missing or unrecognized value falls back to Buy.
			unlockMode = mode == "twitter" ? UnlockMode.Twitter : (mode == "subscribe" ? UnlockMode.Subscribe : (mode == "facebook" ? UnlockMode.Facebook : UnlockMode.Buy));
		}
		else {
			unlockMode = UnlockMode.Buy;
		}
		
		string k = inappID + "_detail_desc";
		string localizedDescription = k.Localize("store");
		
		description = localizedDescription;
		
		// On non-tablet devices, a short description replaces the long one when a localization
		// exists for it.
		if (StoreHelper.IsTablet == false) {
			string shortKey = inappID + "_detail_desc_short";
			string localizedShortDescription = shortKey.Localize("store");
			
			if (localizedShortDescription != shortKey) { // if there is localization
				description = localizedShortDescription;
			}
		}
		

		enabled = Convert.ToInt16(json["enabled"]) == 1;

		// Children are not attached yet, so this counts only the entry's own files.
		Progress = CalculateProgress();
		
		bannerCount = Convert.ToInt32(json["bannerCount"]);
		// The banner index is chosen at random once and remembered. A stored index is kept only
		// while it is below bannerCount; for example, a stored 3 with a count of 2 draws a new
		// value from 0 or 1.
		if (bannerCount > 0) {
			var reusePrevIndex = true;
		
			if (PlayerPrefs.HasKey(inappID + "_banner")) {
				bannerIndex = PlayerPrefs.GetInt(inappID + "_banner");
				if (bannerIndex < bannerCount) {
					reusePrevIndex = false;
				}
			}
			
			if (reusePrevIndex) {
				bannerIndex = UnityEngine.Random.Range(0, bannerCount);
				PlayerPrefs.SetInt(inappID + "_banner", bannerIndex);
			}
		} else {
			bannerIndex = 0;
		}
		
		color = new Color(0, 1, 1);
		bundleColor = new Color(1, 0, 0);
		
		// Writes the field directly, so the setter does not save the value straight back.
		_prevInstalled = System.Convert.ToBoolean(PlayerPrefs.GetInt(inappID + "_upd", 0));
		LoadUserPaused();
	}
	
	/// <summary>
	/// Builds a bare entry with no files and no prices. The saved state goes straight into the
	/// field, skipping the setter, so no events fire and the button state is not derived.
	/// </summary>
	public StoreEntry(string _inappID) {
        ++instanceCounter;
        title = string.Empty;
		inappID = _inappID;
		storeIDs = new List<string>();
		prices = new List<string>();
		description = string.Empty;
		enabled = false;
		_state = (StoreItemState)PlayerPrefs.GetInt(inappID);
	}
    public StoreEntry() {
        ++instanceCounter;
    }
    ~StoreEntry() {
        --instanceCounter;
    }

	/// <summary>
	/// The URL is built from the base, inappID, platform name, product version and file name. A new
	/// product version gives a new download path.
	/// </summary>
	public string GetDataURL(int fileIndex) {
        return string.Format("{0}/{1}/{2}/{3}/{4}", BaseUrl, inappID, Evrerel.Device.PlatformName, Version, files[fileIndex]);
	}
	
	public int Version
	{
		get { return TuneStore.GetProductVersion(inappID); }
	}
	
	static string BaseUrl
	{
		get {
			return TuneStore.StorageURL;
		}
	}
	
	/// <summary>
	/// The local path uses only the file name inside the storage directory, without inappID.
	/// </summary>
	string GetDataPath(int fileIndex) {
		return Path.Combine(StorageDir(), files[fileIndex]);
	}
	
	public static string StorageDirName { get { return "Storage"; } }
	
	/// <summary>
	/// Creates the directory on first use.
	/// </summary>
	public static string StorageDir() {
		var directory = Path.Combine(Utils.persistentDataPath, StorageDirName);
		if (!Directory.Exists(directory))
			Directory.CreateDirectory(directory);
		
		return directory;
	}
	
	#region content progress
	/// <summary>
	/// A bundle reports the sum of its children's sizes recursively and ignores its own dataSize.
	/// </summary>
	public long DataSize {
		get {
			if (HasChildren) {
				long childDataSize = 0;
				foreach (StoreEntry child in children) {
					childDataSize += child.DataSize;
				}
				return childDataSize;
			} else {
				return dataSize;
			}
		}
	}
	
	/// <summary>
	/// An Installed leaf reports its full size no matter what loadedSizes holds, because an
	/// extracted archive is deleted from disk. An entry without a files list reports 0.
	/// </summary>
	public long LoadedSize {
		get {
			if (HasChildren) {
				long childLoadedSize = 0;
				foreach (StoreEntry child in children) {
					childLoadedSize += child.LoadedSize;
				}
				return childLoadedSize;
			} else {
				if (loadedSizes == null)
					return 0;

				if (State == StoreItemState.Installed) {
					return DataSize;
				}

				long result = 0;
				for (int i = 0; i < loadedSizes.Count; ++i) {
					result += loadedSizes[i];
				}
				return result;
			}
        }
	}
	
	bool AllFilesLoaded { get { return FileToLoad == FilesCount; } }
	
	/// <summary>
	/// Content with no files counts as downloaded when every child's content does. With files, the
	/// result is true when the extracted flag is set, or when all bytes are loaded and no
	/// extraction is needed. A downloaded but unextracted zip gives false. A deleted zip with the
	/// flag set gives true.
	/// </summary>
	public bool ContentDownloaded {
		get {
			if (!HasFiles) {
				if (HasChildren) {
					foreach (var child in children) {
						if (!child.ContentDownloaded)
							return false;
					}
				}
				
				return true;
			}
			
			bool loaded = LoadedSize == DataSize;
			bool alreadyExtracted = PlayerPrefs.GetInt(inappID + "_extracted", 0) != 0;
			bool result = (loaded && (!NeedsExtract || alreadyExtracted)) ? true : alreadyExtracted;
			
			Debug.Log("ContentDownloaded for " + inappID + " AllLoaded = " + loaded + ", NeedsExtract = " + NeedsExtract + ", Extracted = " + alreadyExtracted + ", result = " + result);
			
			return result;
		}
	}
	#endregion
	
	#region children
	/// <summary>
	/// Re-sends StateChanged without changing anything, for example to refresh the UI.
	/// </summary>
	public void ForceStateChanged() {
		if (StateChanged != null)
			StateChanged(this);
	}
	
	public void ChildProgressChanged() {
		Progress = CalculateProgress();
	}
	
	/// <summary>
	/// A bundle becomes Installed when every child is installed, but only if it was already bought.
	/// It drops back to bought if any child is not installed. While bought, the button shows
	/// Download if any child is downloading, otherwise Pause if any child is paused. With no
	/// children, the installed check passes.
	/// </summary>
	public void ChildStateChanged() {
		bool shouldSetInstalled = true;
		bool shouldSetPause = false;
		bool shouldSetDownload = false;
		foreach (StoreEntry child in children) {
			if (child.State != StoreItemState.Installed) {
				shouldSetInstalled = false;
			}
			if (child.ButtonState == StoreActionButtonState.Pause) {
				shouldSetPause = true;
			}
			if (child.ButtonState == StoreActionButtonState.Download) {
				shouldSetDownload = true;
			}
		}
		Progress = CalculateProgress();
		if (shouldSetInstalled) {
			if (State != StoreItemState.Stored) {
				State = StoreItemState.Installed;
			}
			
		} else if (State == StoreItemState.Installed) {
			State = StoreItemState.StoreItemBought;
		}
		
		if (State == StoreItemState.StoreItemBought) {
			if (shouldSetDownload) {
				ButtonState = StoreActionButtonState.Download;
			} else if (shouldSetPause) {
				ButtonState = StoreActionButtonState.Pause;
			}
		}
	}
	#endregion
	
	#region installation
	
	/// <summary>
	/// Removes the extracted folder and files from the storage folder under otherPersistentDataPath
	/// rather than StorageDir. It zeroes the loaded sizes, clears the extracted flag and marks the
	/// item previously installed. Setting the state to bought then shows Pause, because the content
	/// is now incomplete.
	/// </summary>
	public void UninstallOlderFiles() {
		if (HasFiles) {
			if (NeedsExtract) {
				string extractPath = Path.Combine(Path.Combine(Utils.otherPersistentDataPath, StorageDirName), inappID);
				if (Directory.Exists(extractPath)) {
					Directory.Delete(extractPath, true); 	// must contain prefabs, textures, videos etc
				}
			}
			
			// try to remove .zip file
			for (int index = 0; index < FilesCount; ++index) {
				var filePath = Path.Combine(Path.Combine(Utils.otherPersistentDataPath, StorageDirName), files[index]);
				if (File.Exists(filePath)) {
					File.Delete(filePath);
				}
				loadedSizes[index] = 0;
			}
		}

		PrevInstalled = true;
		
		PlayerPrefs.SetInt(inappID + "_extracted", 0);
		PlayerPrefs.Save();
		
		State = StoreItemState.StoreItemBought;
	}

	/// <summary>
	/// True only when the two data paths differ and the item has files. That holds when an
	/// extracted folder exists in the other location with the flag set, or when any file exists
	/// there but not at its current path.
	/// </summary>
	public bool ShouldMoveFiles {
		get {
			if (Utils.otherPersistentDataPath != Utils.persistentDataPath && HasFiles) {
				bool alreadyExtracted = PlayerPrefs.GetInt(inappID + "_extracted", 0) != 0;

				if (NeedsExtract) {
					if (alreadyExtracted) {
						var extractPath = Path.Combine(Path.Combine(Utils.otherPersistentDataPath, StorageDirName), inappID);
						if (Directory.Exists(extractPath)) {
							Debug.Log("ShouldMoveFiles " + inappID);
							return true;
						}
					}
				}

				for (int index = 0; index < FilesCount; ++index) {
					var savePath = GetDataPath(index);
					var filePath = Path.Combine(Path.Combine(Utils.otherPersistentDataPath, StorageDirName), files[index]);
					if (!File.Exists(savePath) && File.Exists(filePath)) {
						Debug.Log("ShouldMoveFiles " + inappID);
						return true;
					}
				}
			}

			return false;
		}
	}
	
	/// <summary>
	/// Stops downloads first so no loader keeps writing to files being deleted. Zip files are
	/// always removed, and other files only when forcedRemove is true. Only removed files get their
	/// loaded size reset.
	/// </summary>
	public void Uninstall(bool forcedRemove) {
		PauseDownloadingContent();
		
		if (HasFiles) {
			if (NeedsExtract) {
				string extractPath = Path.Combine(StorageDir(), inappID);
				if (Directory.Exists(extractPath)) {
					Directory.Delete(extractPath, true); 	// must contain prefabs, textures, videos etc
				}
			}
			
			// try to remove .zip file
			for (int index = 0; index < FilesCount; ++index) {
				if (files[index].EndsWith(".zip") || forcedRemove) {
					var filePath = GetDataPath(index); 
					if (File.Exists(filePath)) {
						File.Delete(filePath);
					}
					loadedSizes[index] = 0;
				}
			}
		}

		PlayerPrefs.SetInt(inappID + "_extracted", 0);
		PlayerPrefs.Save();
		
		State = StoreItemState.StoreItemBought;
		// Computed after the state leaves Installed, in which the full size counts as loaded.
		Progress = CalculateProgress();
	}
	
	/// <summary>
	/// A non-manual call is skipped while the user has paused. A manual call clears the pause after
	/// starting the download. Children not yet installed are installed recursively with the same
	/// flag.
	/// </summary>
	public void Install(bool manually) {
		if (!manually && IsUserPaused == 1) {
			return;
		}
		PrevInstalled = false;
		DownloadContent();
		foreach (StoreEntry child in children) {
			if (child.State != StoreItemState.Installed) {
				child.Install(manually);
			}
		}
		
		if (manually) {
			IsUserPaused = 0;
		}
	}
	
	/// <summary>
	/// Checks in order. Complete content shows Open. A bundle without files shows Download and
	/// leaves the downloads to its children. When all files are loaded, it extracts or installs.
	/// Otherwise it requests only the next incomplete file; the following one is started from
	/// StoreEntryComplete.
	/// </summary>
	void DownloadContent() {
		if (ContentDownloaded) {
			ButtonState = StoreActionButtonState.Open;
			return;
		}
		if (!HasFiles && HasChildren) {
			ButtonState = StoreActionButtonState.Download;
			return;
		}
		if (AllFilesLoaded) {
			Progress = 1;
			// The in-progress flag keeps a second extraction from starting on the same archive.
			if (NeedsExtract && !ExtractInProgress) {
				_extractInProgress = true;
				// On success, the extracted flag is saved, the item is installed and the archive
				// deleted. A bad archive is deleted, its size zeroed and the download restarted
				// manually, which also clears the pause. Any other result shows Pause.
				ThreadedExtractor.Extract(GetDataPath(0), Path.Combine(StorageDir(), inappID), 
				                          ThreadedExtractor.ExtractMode.FolderMode, (result) => {
					if (result == ThreadedExtractor.ExtractResult.Extracted) {
						PlayerPrefs.SetInt(inappID + "_extracted", 1);
						PlayerPrefs.Save();
						
						State = StoreItemState.Installed;
						File.Delete(GetDataPath(0));
						_extractInProgress = false;
					} else if (result == ThreadedExtractor.ExtractResult.ErrorBadArchive) {
						_extractInProgress = false;
						File.Delete(GetDataPath(0));
						loadedSizes[0] = 0;
						Install(true);
					} else {
						// something bad happened...
						_extractInProgress = false;
						ButtonState = StoreActionButtonState.Pause;
					}
				});
			} else {
				if (!ExtractInProgress) {
					State = StoreItemState.Installed;
				}
			}
			return;
		}
		int fileIndex = FileToLoad;
		string url = GetDataURL(fileIndex);
		string saveFilePath = GetDataPath(fileIndex);
		
		// A null result shows Pause.
		RemoteFile rFile = RemoteFileLoader.Instance.CreateRemoteFile(url, saveFilePath);
		if (rFile == null) {
			ButtonState = StoreActionButtonState.Pause;
			return;
		}
        
        ButtonState = StoreActionButtonState.Download;

		RemoteFileLoader.Instance.StartFileProcessing(saveFilePath, inappID);
	}

	/// <summary>
	/// Does the same work as the all-files-loaded branch of DownloadContent.
	/// </summary>
	void ExtractAndInstall() {
		Progress = 1;
		if (NeedsExtract && !ExtractInProgress) {
			_extractInProgress = true;
			ThreadedExtractor.Extract(GetDataPath(0), Path.Combine(StorageDir(), inappID), 
				ThreadedExtractor.ExtractMode.FolderMode, (result) => {
				if (result == ThreadedExtractor.ExtractResult.Extracted) {
					PlayerPrefs.SetInt(inappID + "_extracted", 1);
					PlayerPrefs.Save();
					
					State = StoreItemState.Installed;
					File.Delete(GetDataPath(0));
					_extractInProgress = false;
				} else if (result == ThreadedExtractor.ExtractResult.ErrorBadArchive) {
					_extractInProgress = false;
					File.Delete(GetDataPath(0));
					loadedSizes[0] = 0;
					Install(true);
				} else {
					// something bad happened...
					_extractInProgress = false;
					ButtonState = StoreActionButtonState.Pause;
				}
			});
		} else {
			if (!ExtractInProgress) {
				State = StoreItemState.Installed;
			}
		}
	}
	
	/// <summary>
	/// After a good result, the finished file's size is re-read from disk, and a mismatch with its
	/// target shows Pause. When every file is loaded, it extracts or installs. Otherwise the next
	/// file starts only while the button still shows Download, so a pause taken mid-download ends
	/// the chain.
	/// </summary>
	public void StoreEntryComplete(RemoteFile.LoadStatus status, string datapath) {
		if (status == RemoteFile.LoadStatus.Good) {
			for (int i = 0; i < FilesCount; ++i) {
				if (GetDataPath(i) == datapath && File.Exists(datapath)) {
					loadedSizes[i] = (long)new FileInfo(datapath).Length;	// hack to confirm difference (it causes pausing)
					if (loadedSizes[i] != targetSizes[i]) {
						ButtonState = StoreActionButtonState.Pause;
						return;
					}
					break;
				}
			}
			
			if (AllFilesLoaded) {
				Progress = 1;
				if (NeedsExtract && !ExtractInProgress) {
					_extractInProgress = true;
					ThreadedExtractor.Extract(GetDataPath(0), Path.Combine(StorageDir(), inappID), 
					                          ThreadedExtractor.ExtractMode.FolderMode, (result) => {
						if (result == ThreadedExtractor.ExtractResult.Extracted) {
							PlayerPrefs.SetInt(inappID + "_extracted", 1);
							PlayerPrefs.Save();
							
							State = StoreItemState.Installed;
							File.Delete(GetDataPath(0));
							_extractInProgress = false;
						} else if (result == ThreadedExtractor.ExtractResult.ErrorBadArchive) {
							_extractInProgress = false;
							File.Delete(GetDataPath(0));
							loadedSizes[0] = 0;
							Install(true);
						} else {
							// something bad happened...
							_extractInProgress = false;
							ButtonState = StoreActionButtonState.Pause;
						}
					});
				} else {
					if (!ExtractInProgress) {
						State = StoreItemState.Installed;
					}
				}
			} else {
				if (ButtonState == StoreActionButtonState.Download)
					DownloadContent();
			}
		} else if (status == RemoteFile.LoadStatus.Interrupted && !RemoteFileLoader.Instance.IsLoadingAnyFile(inappID)) {	// pause only when no other file of this item is still loading
			ButtonState = StoreActionButtonState.Pause;
		}
	}
	
	/// <summary>
	/// progress is the byte count loaded so far for the file at datapath. An unknown path is logged
	/// and ignored, and an unchanged value raises no event.
	/// </summary>
	public void StoreEntryProgress(long progress, string datapath) {
		int fileIndex = -1;
		for (int i = 0; i < FilesCount; ++i) {
			if (GetDataPath(i) == datapath) {
				fileIndex = i;
				break;
			}
		}
		
		if (fileIndex == -1 || fileIndex == FilesCount) {
			Debug.LogError("StoreEntryProgress " + inappID + " progress = " + progress + ", datapath = " + 
			               datapath + " returns with FileNotFound");
			return;
		}
		
		if (loadedSizes[fileIndex] == progress) {
			return;
		}
		
		loadedSizes[fileIndex] = progress;
		Progress = this.CalculateProgress();
	}
	
	/// <summary>
	/// Runs for every remote file created, so it checks the path against this item's files before
	/// registering its handlers.
	/// </summary>
	void OnCreatedRemoteFile(string filepath) {
		if (!HasFiles) {
			return;
		}
		
		for (int i = 0; i < FilesCount; ++i) {
			if (GetDataPath(i) == filepath) {
				RemoteFileLoader.Instance.RegisterDelegates(inappID, filepath, StoreEntryProgress, StoreEntryComplete);
			}
		}
	}
	
	/// <summary>
	/// Setting the user pause keeps later automatic Install calls from resuming. Every file of this
	/// item stops, children pause recursively, and the button shows Pause.
	/// </summary>
	public void PauseDownloadingContent() {
		Debug.LogError("StoreEntry.PauseDownloadingContent " + inappID);
		IsUserPaused = 1;
		
		for (int i = 0; i < FilesCount; ++i) {
			RemoteFileLoader.Instance.StopFileProcessing(GetDataPath(i), inappID);
		}
		
		foreach (var child in children) {
			child.PauseDownloadingContent();
		}
		
		ButtonState = StoreActionButtonState.Pause;
	}
	#endregion
	
	#region in app
	public bool HasStoreID(string id) {
		return storeIDs.Contains(id);
	}
	
	/// <summary>
	/// The Buy branch ignores the unlock mode. It logs an event and shows Wait until billing
	/// answers. Free items skip the store and report Purchased straight away. When the state is
	/// Open, the open event is raised.
	/// </summary>
	public void PerformBasicAction() {
		if (!enabled) return;
		
		if (_buttonState == StoreActionButtonState.Buy) {
			FlurryAgent.Instance.logEvent("Buy_" + storeIDs[activeStoreIDIndex]);
			
			ButtonState = StoreActionButtonState.Wait;
			if (IsFree) {
				Billing.Instance.OnPurchaseItem(storeIDs[activeStoreIDIndex], Billing.PurchaseResult.Purchased);
			} else {
				Billing.Instance.purchaseItem(storeIDs[activeStoreIDIndex]);
			}
		} else if (_buttonState == StoreActionButtonState.Open && OnItemOpen != null) {
			OnItemOpen.Invoke(inappID);
		}
	}
	
	/// <summary>
	/// Dispatches on the button state. Buy goes by unlock mode: Buy purchases, the two sharing
	/// modes subscribe HandleShareFinished before sharing, and Subscribe opens a page. Pause
	/// resumes manually. Download pauses only while bytes remain. Wait does nothing.
	/// </summary>
	public void PerformAction(string buttonName) {
		Debug.LogError(title + " perform action with state " + _buttonState);
		if (!enabled) return;
		if (_buttonState == StoreActionButtonState.Buy) {
			Audio.PlayClick();
			if (UnlockMode == UnlockMode.Buy) {
				FlurryAgent.Instance.logEvent("Buy_" + buttonName);
				
				ButtonState = StoreActionButtonState.Wait;
				if (IsFree) {
					Billing.Instance.OnPurchaseItem(storeIDs[activeStoreIDIndex], Billing.PurchaseResult.Purchased);
				} else {
					Billing.Instance.purchaseItem(storeIDs[activeStoreIDIndex]);
				}
			} else if (UnlockMode == UnlockMode.Facebook) {
				FlurryAgent.Instance.logEvent("UnlockFacebook_" + buttonName);
				Sharing.Instance.onSharingFinished += HandleShareFinished;
				Sharing.Instance.ShareFacebook("PROMO_facebook".Localize("store"), null, "text/plain");
			} else if (UnlockMode == UnlockMode.Twitter) {
				FlurryAgent.Instance.logEvent("UnlockTwitter_" + buttonName);
				Sharing.Instance.onSharingFinished += HandleShareFinished;
				Sharing.Instance.ShareTwitter("PROMO_twitter".Localize("store"), null, "text/plain");
			} else if (UnlockMode == UnlockMode.Subscribe) {
				FlurryAgent.Instance.logEvent("UnlockSubscribe_" + buttonName);
				Application.OpenURL("http://newsletter.example/subscribe");
				// The item moves to bought right after the page opens.
				State = StoreItemState.StoreItemBought;
			}
			return;
		}
		if (_buttonState == StoreActionButtonState.Open) {
			Audio.PlayClick();
			if (OnItemOpen != null) {
				OnItemOpen.Invoke(inappID);
			}
			return;
		}
		if (_buttonState == StoreActionButtonState.Pause) {
			Audio.PlayClick();
			Install(true);
			return;
		}
		if (_buttonState == StoreActionButtonState.Download) {
			if (LoadedSize < DataSize) {
				Audio.PlayClick();
				PauseDownloadingContent();
			}
			return;
		}
	}
	
	/// <summary>
	/// A successful share on either network unlocks the item. The handler unsubscribes on every
	/// result, so a later share cannot unlock it again.
	/// </summary>
	void HandleShareFinished (Sharing.SharingMode mode, Sharing.SharingResult result)
	{
		switch (mode) {
		case Sharing.SharingMode.Twitter:
			if (result == Sharing.SharingResult.Success) {
				State = StoreItemState.StoreItemBought;
			}
			break;
		case Sharing.SharingMode.Facebook:
			if (result == Sharing.SharingResult.Success) {
				State = StoreItemState.StoreItemBought;
			}
			break;
		}
		Sharing.Instance.onSharingFinished -= HandleShareFinished;
	}
	#endregion
}
