/*
 * A lazily created shared instance loads the character and bracket tables once from the streaming
 * assets folder. Convert splits the text into paragraphs, and ConvertParagraph feeds each
 * paragraph's class, bracket type and value arrays to Bidi, then rebuilds the string in the order
 * Bidi returns.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

public class BidiConvert
{
    private static BidiConvert instance;

    private BidiCharmap charmap;
    private BidiBracketMap bracketmap;

    private sbyte baseDirection = Bidi.implicitEmbeddingLevel;

    private BidiConvert(string symFileName, string braFileName)
    {
        charmap = new BidiCharmap(symFileName);
        bracketmap = new BidiBracketMap(braFileName);
    }

    public static BidiConvert Instance
    {
        get
        {
            if (instance == null)
                instance = new BidiConvert(Path.Combine(Application.streamingAssetsPath, "unicodesym.txt"), Path.Combine(Application.streamingAssetsPath, "unicodebra.txt"));

            return instance;
        }
    }

    public string ConvertParagraph(string str)
    {
        if (string.IsNullOrEmpty(str))
            return str;

        StringBuilder retVal = new StringBuilder();
        sbyte[] codes = charmap.getCodes(str);
        
        sbyte[] brackets = bracketmap.getBracketTypes(str);
        int[] values = bracketmap.getBracketValues(str);

        Bidi reorder = new Bidi(codes, brackets, values, baseDirection);
        // One line break at the text length makes the whole paragraph a single line.
        // reorderArray[i] is the source index of the character shown at position i.
        int[] reorderArray = reorder.getReordering(new int[] { codes.Length });

        for (int i = 0; i < str.Length; i++)
            retVal.Append(str[reorderArray[i]]);

        return retVal.ToString();
    }

    public string Convert(string str)
    {
        if (string.IsNullOrEmpty(str))
            return str;

        // Splits only on Environment.NewLine and keeps empty paragraphs, so "ab\r\n\r\ncd" on
        // Windows yields "ab", "" and "cd".
        string[] paragraphs = str.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        for (int i = 0; i < paragraphs.Length; i++)
            paragraphs[i] = ConvertParagraph(paragraphs[i]);

        return string.Join(Environment.NewLine, paragraphs);
    }
}
