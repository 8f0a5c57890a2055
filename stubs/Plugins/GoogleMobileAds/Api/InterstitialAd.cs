// Stand-in for the ads plug-in's interstitial ad: no ad is ever served here, so every load fails and nothing is shown.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class InterstitialAd
    {
        private readonly string adUnitId;

        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public InterstitialAd(string adUnitId)
        {
            this.adUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request)
        {
            Debug.Log("Ads: load interstitial " + adUnitId + ": no fill");
            if (OnAdFailedToLoad != null)
            {
                OnAdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = "No fill" });
            }
        }

        public bool IsLoaded()
        {
            return false;
        }

        public void Show()
        {
            Debug.Log("Ads: no interstitial loaded for " + adUnitId);
        }
    }
}
