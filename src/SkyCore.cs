/*
 * Steps through the objects shown on the main screen. The list is read once from objects.json in
 * StreamingAssets. ObjectChanged is raised in Start, after every Awake of the scene has subscribed,
 * and after each GoNext.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using MiniJSON;
using Evrerel.MathLib;

public class SkyCore : MonoBehaviour
{
	/// <summary>
	/// ID is the suffix of the object's localization keys, link selects it in the companion apps, and
	/// each flag tells whether that companion app can show it.
	/// </summary>
	public class MissionData
	{
		public string ID;
		public string link;
		public bool solarWalk;
		public bool starWalk;
	}

	public event Action ObjectChanged;

	private List<MissionData> _objects;

	public int CurrentIndex { get; private set; }

	public MissionData CurrentObject
	{
		get { return Objects.Count > 0 ? Objects[CurrentIndex] : null; }
	}

	/// <summary>
	/// Read on first use: InterfaceScript.Awake may ask for the current object before this Awake runs.
	/// </summary>
	private List<MissionData> Objects
	{
		get
		{
			if (_objects == null)
			{
				_objects = Load(Path.Combine(Application.streamingAssetsPath, "objects.json"));
			}
			return _objects;
		}
	}

	private static List<MissionData> Load(string path)
	{
		var result = new List<MissionData>();
		string text = Utils.LoadTextFromStreamingAssets(path);
		var list = text == null ? null : Json.Deserialize(text) as List<object>;
		if (list == null)
		{
			Debug.LogError("SkyCore: can't read objects from " + path);
			return result;
		}
		foreach (var entry in list)
		{
			var item = (Dictionary<string, object>)entry;
			result.Add(new MissionData
			{
				ID = (string)item["id"],
				link = (string)item["link"],
				solarWalk = Convert.ToBoolean(item["solarWalk"]),
				starWalk = Convert.ToBoolean(item["starWalk"]),
			});
		}
		return result;
	}

	void Start()
	{
		ObjectChanged.Raise();
	}

	/// <summary>
	/// Moves by skip objects, wrapping around at both ends of the list.
	/// </summary>
	public void GoNext(int skip)
	{
		CurrentIndex = MathEx.Remainder(CurrentIndex + skip, Objects.Count);
		ObjectChanged.Raise();
	}
}
