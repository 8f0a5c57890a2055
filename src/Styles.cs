/*
 * A lazily created singleton that reads styles.json from streaming assets. The file gives named
 * color tags, named font size tags and modes, where each mode maps keys to colors and font sizes.
 * After loading, it selects the "normal" mode. Lookups go through the current mode and log a
 * message on a miss, returning yellow or 100 instead. Load stops at the first section that fails,
 * leaving isLoaded false.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using System.IO;
using System;

public class Styles {
	private const string StyleTablePath = "styles.json";

	private static Styles _instance;

	public event Action OnModeChanged;

	public static Styles Instance {
		get {
			if(_instance == null) {
				_instance = new Styles();
				// If loading fails, the setter rejects "normal" and the mode stays null, so the
				// ColorByKey overloads return yellow.
				_instance.Load(StyleTablePath);
				_instance.CurrentModeTag = "normal";
			}

			return _instance;
		}
	}

	private Dictionary<string, Color> colorTags;
	private Dictionary<string, int> fontSizeTags;
	private Dictionary<string, Mode> modes;

	private string _currentModeTag;
	public string CurrentModeTag {
		get {
			return _currentModeTag;
		}
		set {
			if(value == _currentModeTag) {
				return;
			}

			// A mode is accepted only after a successful load and only if it exists; OnModeChanged
			// fires only for a real change.
			if(isLoaded == false || modes.ContainsKey(value) == false) {
				Debug.LogError(string.Format("Styles Error: mode {0} not loaded", value));
				return;
			}

			_currentModeTag = value;

			if(OnModeChanged != null) {
				OnModeChanged();
			}
		}
	}

	bool isLoaded;

	private Styles() {
	}

	/// <summary>
	/// Color and font size tags must be loaded before modes, because UpdateMode resolves string
	/// values against both tables.
	/// </summary>
	private void Load(string fileName) {
		var path = Path.Combine(Application.streamingAssetsPath, fileName);
		var text = Utils.LoadTextFromStreamingAssets(path);
		
		if(string.IsNullOrEmpty(text)) {
			Debug.LogError("Styles Error: can't load");
			return;
		}
		
		var djson = Json.Deserialize(text) as Dictionary<string, object>;
		if(djson == null) {
			Debug.LogError("Styles Error: can't parse");
			return;
		}

		if(!LoadColorTags(djson)) {
			Debug.LogError("Styles Error: can't load color tags");
			return;
		}

		if(!LoadFontSizeTags(djson)) {
			Debug.LogError("Styles Error: can't load fontSize tags");
			return;
		}

		if(!LoadModes(djson)) {
			Debug.LogError("Styles Error: can't load modes");
			return;
		}

		isLoaded = true;
	}

	private bool LoadColorTags(Dictionary<string, object> djson) {
		// A missing "colors" key throws from the dictionary indexer, while a value that is not an
		// object returns false.
		var dColors = djson["colors"] as Dictionary<string, object>;
		if(dColors == null) {
			return false;
		}

		colorTags = new Dictionary<string, Color>();
		foreach(var key in dColors.Keys) {
			// Entries that are not color lists are logged and skipped; the section still counts as
			// loaded.
			var c = ColorFromList(dColors[key]);
			if(c != null) {
				colorTags[key] = c.Value;
			} else {
				Debug.LogError(string.Format("Styles Error: tag {0} isn't color", key));
			}
		}

		return true;
	}

	private bool LoadFontSizeTags(Dictionary<string, object> djson) {
		var dFontSizes = djson["fontSizes"] as Dictionary<string, object>;
		if(dFontSizes == null) {
			return false;
		}
		
		fontSizeTags = new Dictionary<string, int>();
		foreach(var pair in dFontSizes) {
			// Values that cannot be converted to int are silently dropped.
			try {
				fontSizeTags[pair.Key] = Convert.ToInt32(pair.Value);
			} catch {
			}
		}

		return (fontSizeTags != null);
	}

	private bool LoadModes(Dictionary<string, object> djson) {
		var dModes = djson["modes"] as Dictionary<string, object>;
		if(dModes == null) {
			return false;
		}

		modes = new Dictionary<string, Mode>();
		// Mode entries that are not objects are skipped.
		foreach(var field in dModes) {
			var modeObj = field.Value as Dictionary<string, object>;
			if(modeObj == null) {
				continue;
			}

			var mode = new Mode();
			foreach(var key in modeObj.Keys) {
				UpdateMode(key, modeObj[key], ref mode);
			}
			
			modes.Add(field.Key, mode);
		}
		
		return true;
	}

	/// <summary>
	/// Tries the value in this order: a color list, a number convertible to int, the name of a font
	/// size tag, and then the name of a color tag. A string such as "12" becomes font size 12
	/// before any tag lookup. A name found in both tag tables resolves as a font size.
	/// </summary>
	private void UpdateMode(string key, object obj, ref Mode mode) {
		var c = ColorFromList(obj);
		if(c != null) {
			mode.colors[key] = c.Value;
			return;
		}
		
		try {
			mode.fontSize[key] = Convert.ToInt32(obj);
			return;
		} catch {
		}
		
		var tag = obj as string;
		if(tag == null) {
			Debug.LogError("Styles Error: color tag " + key + " isn't tag or color");
			return;
		}	
		
		int fontSize;
		if(fontSizeTags.TryGetValue(tag, out fontSize)) {
			mode.fontSize[key] = fontSize;
			return;
		}
		
		Color color;
		if(colorTags.TryGetValue(tag, out color)) {
			mode.colors[key] = color;
			return;
		}
		
		Debug.LogError(string.Format("Styles Error: there isn't tag {0}", tag));
	}

	public Color ColorByKey(string key) {
		if(isLoaded == false || CurrentModeTag == null) {
			return Color.yellow;
		}

		Color c;
		// Reads modes by the current tag; returns yellow when styles are not loaded, no mode is
		// set or the key is missing.
		if(modes[CurrentModeTag].colors.TryGetValue(key, out c)) {
			return c;
		} else {
			Debug.LogError(string.Format("Styles Error: color tag {0} not exist", key));
			return Color.yellow;
		}
	}
	
	//is more safely
	public bool ColorByKey(string key, out Color c) {
		if(isLoaded == true && CurrentModeTag != null && modes[CurrentModeTag].colors.TryGetValue(key, out c)) {
			return true;
		}
		
		c = Color.yellow;
		return false;
		
	}

	/// <summary>
	/// Falls back to defaultKey in the current mode, and returns yellow only when both keys are
	/// missing.
	/// </summary>
	public Color ColorByKey(string key, string defaultKey) {
		if(isLoaded == false || CurrentModeTag == null) {
			return Color.yellow;
		}
		
		Color c1;
		if(modes[CurrentModeTag].colors.TryGetValue(key, out c1)) {
			return c1;
		}
		
		Color c2;
		if(modes[CurrentModeTag].colors.TryGetValue(defaultKey, out c2)) {
			return c2;
		}
		
		Debug.LogError(string.Format("Styles Error: color tag {0} not exist", key));
		return Color.yellow;
	}

	/// <summary>
	/// A missing key is logged and gives 100.
	/// </summary>
	public int FontSizeByKey(string key) {
		int size;
		if(modes[CurrentModeTag].fontSize.TryGetValue(key, out size)) {
			return size;
		} else {
			Debug.LogError(string.Format("Styles Error: font tag {0} not exist", key));
			return 100;
		}
	}

	/// <summary>
	/// Reads the first four list elements as boxed long integers in 0..255 and divides each by 255.
	/// For example, [255,128,0,255] gives (1, 0.502, 0, 1).
	/// </summary>
	private Color? ColorFromList(object obj) {
		var list = obj as List<object>;
		if(list == null) {
			return null;
		}
		
		float r = (long)(list[0]) / 255.0f;
		float g = (long)(list[1]) / 255.0f;
		float b = (long)(list[2]) / 255.0f;
		float a = (long)(list[3]) / 255.0f;
		
		return new Color(r, g, b, a);
	}

	/// <summary>
	/// One mode's resolved values: colors and font sizes are kept in separate dictionaries, filled
	/// by UpdateMode.
	/// </summary>
	private class Mode {
		public Dictionary<string, Color> colors;
		public Dictionary<string, int> fontSize;

		public Mode() {
			colors = new Dictionary<string, Color>();
			fontSize = new Dictionary<string, int>();
		}
	}
}
