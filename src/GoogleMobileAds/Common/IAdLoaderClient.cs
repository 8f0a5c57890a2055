/*
 * Internal contracts that a platform ad client implements. There is one for loading native
 * template ads, one for banners, and one for reading a loaded template ad's assets. Each reports
 * results through events rather than return values.
 */
using System;
using System.Collections.Generic;
using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    /// <summary>
    /// Only a failure event and a template-loaded event exist, so a caller must subscribe to both
    /// to learn the outcome of LoadAd.
    /// </summary>
    internal interface IAdLoaderClient
    {
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        // Define AdMob events.
        event EventHandler<CustomNativeEventArgs> onCustomNativeTemplateAdLoaded;

        // Loads the ad.
        void LoadAd(AdRequest request);
    }

    /// <summary>
    /// Only CreateBannerView takes an ad unit, size and position; the other calls take none, so
    /// they act on the view it created.
    /// </summary>
    internal interface IBannerClient
    {
        // Define AdMob events.
        event EventHandler<EventArgs> OnAdLoaded;

        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        event EventHandler<EventArgs> OnAdOpening;

        event EventHandler<EventArgs> OnAdClosed;

        event EventHandler<EventArgs> OnAdLeavingApplication;

        // Creates Banner View.
        void CreateBannerView(string adUnitId, AdSize adSize, AdPosition position);

        // Loads the ad.
        void LoadAd(AdRequest request);

        // Shows the banner ad.
        void ShowBannerView();

        // Hides the banner ad.
        void HideBannerView();

        // Destroys the bannerView.
        void DestroyBannerView();
    }

    /// <summary>
    /// Assets are looked up by name; GetAvailableAssetNames lists the keys that the text, image and
    /// click calls accept.
    /// </summary>
    internal interface ICustomNativeTemplateClient
    {
        string GetTemplateId();

        byte[] GetImageByteArray(string key);

        List<string> GetAvailableAssetNames();

        string GetText(string key);

        void PerformClick(string assetName);

        void RecordImpression();
    }

}
