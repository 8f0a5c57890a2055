// Stand-in for the ads plug-in's arguments of a loaded custom native ad; only named as an event type.
using System;

namespace GoogleMobileAds.Api
{
    public class CustomNativeEventArgs : EventArgs
    {
    }
}
