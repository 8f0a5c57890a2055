/*
 * Font asset that pairs a font with a size, a line spacing and an optional material override. Two
 * definitions compare equal when font, line spacing and size match; the material is not compared.
 */
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;


using System;
using UnityEngine;


/// <summary>
/// Sprite font definition, it defines texture for font and UV coordinates to particular symbols,
/// and serves as data container while the sprite text is constructed.
/// </summary>
[Serializable]
public class SpriteFontDefinition : ScriptableObject
{
    #region Public fields // visible in inspector

    // the height of an uppercase letter
    public int fontSize;

    // material containing the font texture, should have shader that is NGUI/Sprite Text
    [SerializeField]
    private Material _material;
    // the font file used to create this definition
    public Font font;

    public float lineSpacing;

    #endregion

    #region Public properties

    public Material material
    {
        // Falls back to the font's own material when no override is assigned; font must then be
        // non-null.
        get { return _material == null ? font.material : _material; }
        set { _material = value; }
    }

    #endregion
    
    public void Init()
    {
    }

    #region IEquatable virtual methods for quick comparison 

    public override bool Equals(object obj)
    {
        var s = obj as SpriteFontDefinition;
        if (ReferenceEquals(s, null)) return false;
        if (!Equals(s)) return false;
        return true;
    }

    /// <summary>
    /// Compares only font, lineSpacing and fontSize, which are the same fields GetHashCode uses.
    /// Equal definitions therefore hash alike.
    /// </summary>
    public bool Equals(SpriteFontDefinition s)
    {
        if (ReferenceEquals(s, null)) return false;
        if (font != s.font) return false;
        if (lineSpacing != s.lineSpacing) return false;
        if (fontSize != s.fontSize) return false;
        return true;
    }

    /// <summary>
    /// Folds each field in with multiplier 31. For fontSize 12 the first step gives 31*1+12 = 43. A
    /// null font is skipped rather than hashed.
    /// </summary>
    public override int GetHashCode()
    {
        int hash = 1;
        int seed = 31;
        hash = seed * hash + fontSize.GetHashCode();
        hash = seed * hash + lineSpacing.GetHashCode();
        if (font != null) hash = seed * hash + font.GetHashCode();
        return hash;
    }

    #endregion
}
