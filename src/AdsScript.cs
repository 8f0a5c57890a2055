/*
 * Keeps one interstitial ad requested and shows it when asked, paced by the server's ad rules that
 * AdCenter keeps: a loaded ad is offered only when its rule neither delays nor skips it.
 */
using UnityEngine;
using GoogleMobileAds.Api;
using Evrerel.Interface;
using Evrerel.Service;

public class AdsScript : MonoBehaviour
{
	/// <summary>
	/// The ad's id in the rules file.
	/// </summary>
	private const string InterstitialRuleId = "interstitial";

	/// <summary>
	/// Typical session length in seconds; a rule's delay in percents is a share of it.
	/// </summary>
	private const float SessionLength = 600.0f;

	/// <summary>
	/// Placeholder ad unit, not a real one.
	/// </summary>
	[SerializeField]
	private string interstitialUnitId = "ca-app-pub-0000000000000000/0000000000";

	public AppIdentifier appIdentifier;

	private AdCenter adCenter;

	/// <summary>
	/// The ad being loaded or loaded; null after a failed load or once shown.
	/// </summary>
	private InterstitialAd interstitial;

	void Start()
	{
		adCenter = new AdCenter(appIdentifier.ApplicationIdentifier, "http://couchdb.example/evrerel-ads", SessionLength);
		RequestInterstitial();
	}

	private void RequestInterstitial()
	{
		var ad = new InterstitialAd(interstitialUnitId);
		interstitial = ad;
		ad.OnAdFailedToLoad += (sender, args) =>
		{
			Debug.Log("AdsScript: interstitial failed to load: " + args.Message);
			if (interstitial == ad)
			{
				interstitial = null;
			}
		};
		ad.LoadAd(new AdRequest.Builder().Build());
	}

	/// <summary>
	/// False while no ad is loaded; a failed ad is requested again here for the next chance.
	/// </summary>
	public bool ReadyToShowInterstitial()
	{
		if (interstitial == null)
		{
			RequestInterstitial();
			return false;
		}
		if (!interstitial.IsLoaded())
		{
			return false;
		}
		return !adCenter.ShouldDelayAd(InterstitialRuleId) && !adCenter.ShouldIgnoreAd(InterstitialRuleId);
	}

	/// <summary>
	/// Shows the loaded ad and requests the next one.
	/// </summary>
	public void TurnInterstitial()
	{
		if (interstitial == null || !interstitial.IsLoaded())
		{
			return;
		}
		interstitial.Show();
		RequestInterstitial();
	}
}
