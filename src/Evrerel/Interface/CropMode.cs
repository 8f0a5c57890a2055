/*
 * Ways to cut an image to a target rectangle.
 */
using UnityEngine;

namespace Evrerel.Interface
{
    public enum CropMode
    {
        CropAll,						//cut from the image part of the limitrect to get the dest image
        CropX,							//cut only width
        CropY,							//cut only height
        HorizontalBanner,				//cut in a predefined size from top edge
        StoreBanner,					//cut in a predefined size, adjust to store
    }
}
