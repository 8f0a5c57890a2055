/*
 * Unity render queue values; lower numbers render first.
 */
namespace Evrerel
{
    public enum RenderQueue : int
    {
        Background = 1000,
        Geometry = 2000,
        AlphaTest = 2450,
        Transparent = 3000,
        Overlay = 4000
    }
}
