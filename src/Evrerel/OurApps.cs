/*
 * Builds a static list of other apps, once, from fixed entries. Entries whose short name has no
 * app id, or whose id matches the running bundle, are left out. GetApp looks up entries that were
 * not installed when the list was filled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel {
	public class AppItem {
		public string id;
		public string icon;
		public string title;
		public string openParameter;
		public bool isInstalled;

		public AppItem(string _id, string _title, string _icon, string _openParameter) {
			id = _id;
			title = _title;
			icon = _icon;
			openParameter = _openParameter;
			isInstalled = false;
		}
	}

	/// <summary>
	/// Entries are added in a fixed order, and the list is passed to Shuffle once, after the last
	/// entry is added.
	/// </summary>
	public class OurApps {

		public static List<AppItem> apps = new List<AppItem>();
		/// <summary>
		/// This flag stops FillApps from adding duplicates on later calls. The isInstalled values
		/// are therefore never refreshed after the first fill.
		/// </summary>
		public static bool constructed = false;

		public static void FillApps() {
			if(constructed) return;
			AddIfExists(new AppItem("Star Walk 2", "Star Walk 2", "StarWalk2", "title-StarWalk2"));
			AddIfExists(new AppItem("Solar Walk 2", "Solar Walk 2", "SolarWalk2", "title-SolarWalk2"));
			AddIfExists(new AppItem("Star Walk Kids", "Star Walk Kids", "SWK", "title-StarWalkKids"));
			AddIfExists(new AppItem("Solar Walk", "Solar Walk", "SolarWalk", "title-SolarWalk"));
			AddIfExists(new AppItem("Star Walk", "Star Walk", "StarWalk", "title-StarWalk"));
			AddIfExists(new AppItem("Solar Walk Lite", "Solar Walk Lite", "SLWLite", "title-SolarWalkLite"));
			AddIfExists(new AppItem("Sky Live", "Sky Live", "SkyLive", "title-SkyLive"));
			AddIfExists(new AppItem("Next Quote", "Next Quote", "WTQ", "title-WhatTheQuote"));
			AddIfExists(new AppItem("Next Numbers 2", "Next Numbers 2", "NN2", "title-NextNumbers2"));
			AddIfExists(new AppItem("Star Walk 2 Free", "Star Walk 2 Free", "StarWalk2", "title-StarWalk2Free"));
			AddIfExists(new AppItem("Solar Walk 2 Free", "Solar Walk 2 Free", "SolarWalk2", "title-SolarWalk2Free"));
			AddIfExists(new AppItem("Solar Walk Free", "Solar Walk Free", "SolarWalk", "title-SolarWalkFree"));
			apps.Shuffle();
			constructed = true;
		}

		public static void AddIfExists(AppItem item) {
			string prefix = "title-";
			// The short name is the open parameter with its first six characters removed, so
			// "title-Example" becomes "Example". A parameter shorter than the prefix throws.
			string shortName = item.openParameter.Substring(prefix.Length);
			string app_id = AppIds.AppIdByName(shortName);
			if(app_id == null) return; // There is not such app, so do not add;
			if(app_id == Versions.BundleId) return; // App with the same id as current app, so do not add;
			item.isInstalled = (Market.IsAppInstalledByIDFast(app_id));
			apps.Add(item);
		}

		/// <summary>
		/// The index counts from 1 among apps not marked installed: index 1 returns the first such
		/// app. Zero, negative or too-large indexes return null.
		/// </summary>
		public static AppItem GetApp(int index) {
			FillApps();
			int n = 0;
			foreach(var app in apps) {
				if(!app.isInstalled) {
					n++;
					if(n == index) return app;
				}
			}
			return null;
		}

	}
}
