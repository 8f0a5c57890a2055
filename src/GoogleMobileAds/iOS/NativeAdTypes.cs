namespace GoogleMobileAds.iOS
{
    /// <summary>
    /// Flags selecting which native ad kinds to request.
    /// </summary>
    public struct NativeAdTypes
    {
        public bool customTemplateAd;
        public bool appInstallAd;
        public bool contentAd;
    }
}
