namespace Evrerel
{
    /// <summary>
    /// The type of a data entry
    /// </summary>
    public enum ResourceSourceType
    {
        /// <summary>
        /// resource item from Resources folder of the Unity project
        /// </summary>
        UnityResource,
        /// <summary>
        /// Item from StreamingAssets folder of the Unity project
        /// </summary>
        StreamingAssetsFile,
        /// <summary>
        /// AssetBundle from StreamingAssets folder of the Unity project
        /// </summary>
        StreamingAssetsAssetBundle,
        /// <summary>
        /// File downloadable from the Internet
        /// </summary>
        DownloadableFile,
        /// <summary>
        /// AssetBundle downloadable from the Internet
        /// </summary>
        DownloadableAssetBundle,
        /// <summary>
        /// Local file - for case of extending the framework
        /// </summary>
        LocalFile,
        /// <summary>
        /// Local AssetBundle - for case of extending the framework
        /// </summary>
        LocalAssetBundle
    }
}
