/*
 * Contracts for in-app purchases made through ads. A default processor checks a SKU, then handles
 * a finished result, which the processor completes with FinishPurchase.
 */
namespace GoogleMobileAds.Api
{
    public interface IDefaultInAppPurchaseProcessor
    {
        // Processes the completed purchase.
        void ProcessCompletedInAppPurchase(IInAppPurchaseResult result);

        // Determines whether the purchase can be processed.
        bool IsValidPurchase(string sku);

        // The Android public key.
        string AndroidPublicKey { get; }
    }

    /// <summary>
    /// A custom purchase carries a product id and is closed by recording one resolution type.
    /// </summary>
    public interface ICustomInAppPurchase
    {
        string ProductId { get; }

        void RecordResolution(PurchaseResolutionType resolution);
    }

    public interface ICustomInAppPurchaseProcessor
    {
        void ProcessInAppPurchase(ICustomInAppPurchase purchase);
    }

    public interface IInAppPurchaseResult
    {
        string ProductId { get; }

        void FinishPurchase();
    }
}
