/*
 * Value sets used by the ad and purchase calls. Ad position and gender have fixed numbers starting
 * at zero. Native ads have a single custom-template kind. Purchase outcomes are failure, success,
 * cancellation or an invalid product.
 */
using System;

namespace GoogleMobileAds.Api
{
  public enum AdPosition
  {
      Top = 0,

      Bottom = 1,

      TopLeft = 2,

      TopRight = 3,

      BottomLeft = 4,

      BottomRight = 5
  }

  public enum Gender
  {
      Unknown = 0,

      Male = 1,

      Female = 2
  }


  // Type of native ad to request.
  public enum NativeAdType
  {
      // Represents a custom template native ad.
      CustomTemplate
  }


  /// Indicates the type of PurchaseResolution.
  public enum PurchaseResolutionType
  {
      // A PurchaseResolution indicating failure.
      Failure,

      // A PurchaseResolution indicating success.
      Success,

      // A PurchaseResolution indicating cancellation.
      Cancelled,

      // A PurchaseResolution indicating an invalid product.
      InvalidProduct
  }

}
