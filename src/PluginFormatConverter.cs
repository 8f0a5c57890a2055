/*
 * Translates the integer format codes the plugin reports into Unity TextureFormat values. The
 * private enum fixes the codes by declaration order, starting from 1. unityFormat casts the code
 * to that enum and switches to the Unity member of the same name. Codes outside 1 to 44 fall back
 * to RGBA32.
 */
using UnityEngine;

public class PluginFormatConverter : MonoBehaviour {
    /// <summary>
    /// Members after Alpha8 take consecutive values, so inserting or reordering one shifts every
    /// later code the plugin sends.
    /// </summary>
    private enum PluginTextureFormat {
        /// <summary>
        /// Code 0 has no member and maps to the default.
        /// </summary>
        Alpha8 = 1,
        ARGB4444,
        RGB24,
        RGBA32,
        ARGB32,
        /// <summary>
        /// RGB565 is code 6 and R16 is code 7.
        /// </summary>
        RGB565,        
        R16,
        /// <summary>
        /// DXT1 and DXT5 are codes 8 and 9.
        /// </summary>
        DXT1,
        DXT5,      
        /// <summary>
        /// RGBA4444 is code 10 and BGRA32 is code 11.
        /// </summary>
        RGBA4444,     
        BGRA32,       
        /// <summary>
        /// The half and float formats run from RHalf at 12 to RGBAFloat at 17, and YUY2 is 18.
        /// </summary>
        RHalf,        
        RGHalf,       
        RGBAHalf,     
        RFloat,       
        RGFloat,      
        RGBAFloat,    
        YUY2,         
        /// <summary>
        /// The four PVRTC members are codes 19 to 22.
        /// </summary>
        PVRTC_RGB2,   
        PVRTC_RGBA2,  
        PVRTC_RGB4,
        PVRTC_RGBA4,
        /// <summary>
        /// ETC_RGB4 is 23, ATC_RGB4 is 24 and ATC_RGBA8 is 25.
        /// </summary>
        ETC_RGB4,     
        ATC_RGB4,     
        ATC_RGBA8,    
        /// <summary>
        /// The EAC members are codes 26 to 29.
        /// </summary>
        EAC_R,        
        EAC_R_SIGNED, 
        EAC_RG,       
        EAC_RG_SIGNED,
        /// <summary>
        /// ETC2_RGB, ETC2_RGBA1 and ETC2_RGBA8 are 30, 31 and 32.
        /// </summary>
        ETC2_RGB,
        ETC2_RGBA1,
        ETC2_RGBA8,
        /// <summary>
        /// The ASTC RGB block sizes 4x4 to 12x12 are codes 33 to 38.
        /// </summary>
        ASTC_RGB_4x4,
        ASTC_RGB_5x5,
        ASTC_RGB_6x6,
        ASTC_RGB_8x8,
        ASTC_RGB_10x10,
        ASTC_RGB_12x12,
        /// <summary>
        /// The ASTC RGBA block sizes 4x4 to 12x12 are codes 39 to 44, the highest code.
        /// </summary>
        ASTC_RGBA_4x4,
        ASTC_RGBA_5x5,
        ASTC_RGBA_6x6,
        ASTC_RGBA_8x8,
        ASTC_RGBA_10x10,
        ASTC_RGBA_12x12,
    }

    public static TextureFormat unityFormat(int pluginFormat){
        // Casting an int to an enum does not check its range, so unknown codes reach the switch
        // and match no case.
        PluginTextureFormat format = (PluginTextureFormat)pluginFormat;
        // This is the result for every code without a case, such as 0 or 45.
        TextureFormat result = TextureFormat.RGBA32;
        // Each case maps to the Unity member with the same name; for example, 5 yields ARGB32 and
        // 23 yields ETC_RGB4.
        switch (format)
        {
            case PluginTextureFormat.Alpha8:
                result = TextureFormat.Alpha8;
            break;
            case PluginTextureFormat.ARGB4444:
                result = TextureFormat.ARGB4444;
            break;
            case PluginTextureFormat.RGB24:
                result = TextureFormat.RGB24;
            break;
            case PluginTextureFormat.RGBA32:
                result = TextureFormat.RGBA32;
            break;
            case PluginTextureFormat.ARGB32:
                result = TextureFormat.ARGB32;
            break;
            case PluginTextureFormat.RGB565:
                result = TextureFormat.RGB565;
            break;
            case PluginTextureFormat.R16:
                result = TextureFormat.R16;
            break;
            case PluginTextureFormat.DXT1:
                result = TextureFormat.DXT1;
            break;
            case PluginTextureFormat.DXT5:
                result = TextureFormat.DXT5;
            break;  
            case PluginTextureFormat.RGBA4444:
                result =  TextureFormat.RGBA4444;
            break;
            case PluginTextureFormat.BGRA32:
                result =  TextureFormat.BGRA32;
            break;
            case PluginTextureFormat.RHalf:
                result =  TextureFormat.RHalf;
            break;
            case PluginTextureFormat.RGHalf:
                result =  TextureFormat.RGHalf;
            break;
            case PluginTextureFormat.RGBAHalf:
            result =  TextureFormat.RGBAHalf;
            break;
            case PluginTextureFormat.RFloat:
                result =  TextureFormat.RFloat;
            break;
            case PluginTextureFormat.RGFloat:
                result =  TextureFormat.RGFloat;
            break;
            case PluginTextureFormat.RGBAFloat:
                result =  TextureFormat.RGBAFloat;
            break;
            case PluginTextureFormat.YUY2:
                result =  TextureFormat.YUY2;
            break;
            case PluginTextureFormat.PVRTC_RGB2:
                result =  TextureFormat.PVRTC_RGB2;
            break;
            case PluginTextureFormat.PVRTC_RGBA2:
                result =  TextureFormat.PVRTC_RGBA2;
            break;
            case PluginTextureFormat.PVRTC_RGB4:
                result =  TextureFormat.PVRTC_RGB4;
            break;
            case PluginTextureFormat.PVRTC_RGBA4:
                result =  TextureFormat.PVRTC_RGBA4;
            break;
            case PluginTextureFormat.ETC_RGB4:
                result =  TextureFormat.ETC_RGB4;
            break;
            case PluginTextureFormat.ATC_RGB4:
                result =  TextureFormat.ATC_RGB4;
            break;
            case PluginTextureFormat.ATC_RGBA8:
                result =  TextureFormat.ATC_RGBA8;
            break;
            case PluginTextureFormat.EAC_R:
                result =  TextureFormat.EAC_R;
            break;
            case PluginTextureFormat.EAC_R_SIGNED:
                result =  TextureFormat.EAC_R_SIGNED;
            break;
            case PluginTextureFormat.EAC_RG:
            	result  = TextureFormat.EAC_RG;
            break;
            case PluginTextureFormat.EAC_RG_SIGNED:
                result =  TextureFormat.EAC_RG_SIGNED;
            break;
            case PluginTextureFormat.ETC2_RGB:
                result =  TextureFormat.ETC2_RGB;
            break;
            case PluginTextureFormat.ETC2_RGBA1:
                result =  TextureFormat.ETC2_RGBA1;
            break;
            case PluginTextureFormat.ETC2_RGBA8:
                result =  TextureFormat.ETC2_RGBA8;
            break;
            case PluginTextureFormat.ASTC_RGB_4x4:
                result =  TextureFormat.ASTC_RGB_4x4;
            break;
            case PluginTextureFormat.ASTC_RGB_5x5:
                result =  TextureFormat.ASTC_RGB_5x5;
            break;
            case PluginTextureFormat.ASTC_RGB_6x6:
                result =  TextureFormat.ASTC_RGB_6x6;
            break;
            case PluginTextureFormat.ASTC_RGB_8x8:
                result =  TextureFormat.ASTC_RGB_8x8;
            break;
            case PluginTextureFormat.ASTC_RGB_10x10:
                result =  TextureFormat.ASTC_RGB_10x10;
            break;
            case PluginTextureFormat.ASTC_RGB_12x12:
                result =  TextureFormat.ASTC_RGB_12x12;
            break;
            case PluginTextureFormat.ASTC_RGBA_4x4:
                result =  TextureFormat.ASTC_RGBA_4x4;
            break;
            case PluginTextureFormat.ASTC_RGBA_5x5:
                result =  TextureFormat.ASTC_RGBA_5x5;
            break;
            case PluginTextureFormat.ASTC_RGBA_6x6:
                result =  TextureFormat.ASTC_RGBA_6x6;
            break;
            case PluginTextureFormat.ASTC_RGBA_8x8:
                result =  TextureFormat.ASTC_RGBA_8x8;
            break;
            case PluginTextureFormat.ASTC_RGBA_10x10:
                result =  TextureFormat.ASTC_RGBA_10x10;
            break;
            case PluginTextureFormat.ASTC_RGBA_12x12:
                result =  TextureFormat.ASTC_RGBA_12x12;
            break;
        }
        // Returns the mapped format, or RGBA32 when no case matched.
        return result;
    }
}
