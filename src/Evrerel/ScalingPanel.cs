/*
 * Fits content by scaling the game object: layout turns the requested size into a transform scale
 * relative to InitialSize, and the reported size is InitialSize times that scale.
 */
using UnityEngine;

namespace Evrerel
{
    namespace Interface
    {
        /*
         * This panel may change it's size by scaling game object. 
         */
        public class ScalingPanel : Control
        {
            public ScalingPanel()
            {
            }

            // Current size of element.
            public override Vector2 get_size(bool in_points)
            {
                return (new Vector2(	InitialSize.x * gameObject.transform.localScale.x, 
                                        InitialSize.y * gameObject.transform.localScale.y)) * ((in_points) ? 1.0f : PixelScale);
            }

            public override void OnLayout()
            {

                if (InitialSize == Vector2.zero)
                    return;
                float localscale;
                // Width drives the scale; when width is zero, height is used instead, and a zero
                // height reuses the width's scale. For example, InitialSize (100, 50), PixelScale
                // 2 and size (400, 0) give scale 2 on both axes.
                if (size.x > 0)
                    localscale = size.x / PixelScale / InitialSize.x;
                else
                    localscale = size.y / PixelScale / InitialSize.y;
                
                float localscaley = (size.y > 0) ? size.y / PixelScale / InitialSize.y : localscale;
                gameObject.transform.localScale = new Vector3(localscale, localscaley, 1.0f);
                size = InitialSize * PixelScale;
            }
        }
    }
}
