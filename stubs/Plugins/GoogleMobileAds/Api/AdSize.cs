// Stand-in for the ads plug-in's banner size; only named as a parameter type.
namespace GoogleMobileAds.Api
{
    public class AdSize
    {
    }
}
