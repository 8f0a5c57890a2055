/*
 * Keeps per-ad rules in memory and answers whether an ad should wait or be skipped. The
 * constructor first parses the cached rules file, then requests a newer copy from the server,
 * written to that same path. When the download reports new content, the file is parsed again and
 * the rules are replaced. Both decision methods return false for ids with no rule, so unknown ads
 * are neither delayed nor skipped.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections.Generic;
using MiniJSON;
using Evrerel.Network;

namespace Evrerel.Service
{
	public class AdCenter
	{
		/// <summary>
		/// Keyed by adId; a repeated adId makes Add throw, which the catch in LoadRules turns into
		/// a logged error, keeping the blocks read before it.
		/// </summary>
		private Dictionary<string, AdBlock> ads = new Dictionary<string, AdBlock>();
		/// <summary>
		/// Seconds; multiplied by an ad's adDelayInPercents to get its delay threshold.
		/// </summary>
		private float mediumSessionLength;

		private readonly string rulesFileName = "AdRules.json";

		public AdCenter(string applicationIdentifier, string serverURL, float sessionLength)
		{
			Debug.Log("Create AdCenter");

			mediumSessionLength = sessionLength;
			
			Load ();
			RequestNewRules(applicationIdentifier, serverURL);
		}

		private void Load()
		{
			LoadRules();
		}

		private void LoadRules()
		{
			string filePath = Path.Combine(Application.persistentDataPath, rulesFileName);
			
			if (File.Exists (filePath) == false)
			{
				PrintError("LoadAds", "File not exist");
				return;
			}

			string content = Utils.ReadAllText (filePath);
			
			if (string.IsNullOrEmpty (content))
			{
				PrintError("LoadAds", "Can't load file");
				return;
			}

			Dictionary<string, object> json = Json.Deserialize (content) as Dictionary<string, object>;

			if (json == null)
			{
				PrintError ("LoadAds", "Can't parse file");
				return;
			}

			try
			{
				// Cleared before the AdBlocks check, so a file without that tag leaves no rules at
				// all.
				ads.Clear();

				var adsArray = json["AdBlocks"] as List<object>;
				
				if (adsArray == null)
				{
					PrintError ("LoadAds", "Can't find AdBlocks tag");
					return;
				}
				
				foreach (var serverAd in adsArray)
				{
					var itemBlock = serverAd as Dictionary<string, object>;
					
					AdBlock ad = new AdBlock();
					
					ad.adId = itemBlock["adId"] as string;
					
					if (itemBlock.ContainsKey("adProbability"))
					{
						// Clamped into 0..1, so 1.5 becomes 1 and -0.2 becomes 0.
						ad.adProbability = Mathf.Clamp01(Convert.ToSingle(itemBlock["adProbability"]));
					}
					
					if (itemBlock.ContainsKey("adDelayInSeconds"))
					{
						ad.adDelayInSeconds = Convert.ToSingle(itemBlock["adDelayInSeconds"]);
					}
					
					if (itemBlock.ContainsKey("adDelayInPercents"))
					{
						ad.adDelayInPercents = Convert.ToSingle(itemBlock["adDelayInPercents"]);
					}
					
					ads.Add (ad.adId, ad);
				}
			}
			catch (Exception e)
			{
				PrintError ("LoadAds", e.Message);
			}
		}

		private void RequestNewRules(string applicationIdentifier, string serverURL)
		{
			string fileName = "ad-rules-" + applicationIdentifier;
			Uri uri = new Uri (serverURL + "/" + fileName);
			string filePath = Path.Combine(Application.persistentDataPath, rulesFileName);
			
			Debug.Log ("Request ads: " + uri.AbsoluteUri);
			// The download targets the path LoadRules reads, and its callback may arrive later, so
			// the cached rules answer until then.
			DownloadFile.Load (uri, filePath, delegate(DownloadFile.DownloadStatus status) {
				
				if (status == DownloadFile.DownloadStatus.Complete)
				{
					LoadRules();
				}
				else if (status == DownloadFile.DownloadStatus.NotModified)
				{
					// noting to do. file already exist and loaded
				}
				else
				{
					PrintError ("RequestNewAds", "can't load new rules");
				}
				
			}, false);
		}

		private void PrintError(string name, string message)
		{
			Debug.LogError (string.Format("AdCenter.{0}: {1}", name, message));
		}
		
		public bool ShouldDelayAd(string id)
		{
			if (ads.ContainsKey (id) == false)
			{
				return false;
			}

			AdBlock ad = ads [id];

			// -1 is the AdBlock default and means the limit is not set.
			if (ad.adDelayInSeconds != -1)
			{
				if (Time.realtimeSinceStartup < ad.adDelayInSeconds)
				{
					return true;
				}
			}

			if (ad.adDelayInPercents != -1) 
			{			
				// With adDelayInPercents 0.25 and a 600-second session, the ad waits until 150
				// seconds after startup.
				if (Time.realtimeSinceStartup < ad.adDelayInPercents * mediumSessionLength)
				{
					return true;
				}
			}
			
			return false;
		}

		public bool ShouldIgnoreAd(string id)
		{
			if (ads.ContainsKey (id) == false)
			{
				return false;
			}
			
			AdBlock ad = ads [id];
			
			// With adProbability 0.7, a roll of 0.8 skips the ad, so about 30% of requests are
			// ignored.
			if (UnityEngine.Random.Range(0.0f, 1.0f) > ad.adProbability)
			{
				return true;
			}

			return false;
		}

#region Data
		
		/// <summary>
		/// Defaults mean no delays and an ad that is always shown.
		/// </summary>
		private class AdBlock
		{
			public string adId = string.Empty;
			public float adDelayInSeconds = -1.0f;
			public float adDelayInPercents = -1.0f;
			public float adProbability = 1.0f;
		}
#endregion
	}
}
