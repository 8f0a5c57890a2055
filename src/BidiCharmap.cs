/*
 * Maps characters to Unicode bidirectional class codes using a table read from a binary file of
 * 5-byte records, each a 4-byte integer key followed by a 1-byte class. Each key starts a range: a
 * character takes the class of the largest key not above it, found by binary search, so the keys
 * must be stored in ascending order. The getCodes overloads all go through convert, which fills a
 * caller-supplied array. dumpCodes and dumpChar write readable text forms of codes and characters
 * to a StreamWriter.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

public class BidiCharmap
{
    private const sbyte L = 0;
    private const sbyte LRE = 1;
    private const sbyte LRO = 2;
    private const sbyte R = 3;
    private const sbyte AL = 4;
    private const sbyte RLE = 5;
    private const sbyte RLO = 6;
    private const sbyte PDF = 7;
    private const sbyte EN = 8;
    private const sbyte ES = 9;
    private const sbyte ET = 10;
    private const sbyte AN = 11;
    private const sbyte CS = 12;
    private const sbyte NSM = 13;
    private const sbyte BN = 14;
    private const sbyte B = 15;
    private const sbyte S = 16;
    private const sbyte WS = 17;
    private const sbyte ON = 18;
    private const sbyte RLI = 20;
    private const sbyte LRI = 19;
    private const sbyte FSI = 21;
    private const sbyte PDI = 22;

    private const sbyte TYPE_MIN = 0; // L
    private const sbyte TYPE_MAX = 22; // PDI

    private static readonly string[] typenames = Bidi.typenames;

    protected string name;

    /// <summary>
    /// Parallel arrays: rangeStarts holds the sorted range-start keys and rangeTypes holds the class
    /// at the same position.
    /// </summary>
    private int[] rangeStarts;
    private sbyte[] rangeTypes;

    /// <summary>
    /// Each record is 5 bytes, so a 50-byte file gives 10 entries. The loop reads a little-endian
    /// Int32 key and then one byte until the stream ends.
    /// </summary>
    public BidiCharmap(string filename)
    {
        using (FileStream inf = new FileStream(filename, FileMode.Open, FileAccess.Read))
        {
            long length = inf.Length;
            this.rangeStarts = new int[length / 5];
            this.rangeTypes = new sbyte[length / 5];

            using (BinaryReader r = new BinaryReader(inf, new ASCIIEncoding()))
            {
                int i = 0;

                while (r.BaseStream.Position != r.BaseStream.Length)
                {
                    int index = r.ReadInt32();
                    sbyte type = (sbyte)r.ReadByte();
                    rangeStarts[i] = index;
                    rangeTypes[i] = type;
                    i++;
                }
            }
        }
    }

    public sbyte[] getCodes(string str)
    {
        return getCodes(str.ToCharArray());
    }

    public sbyte[] getCodes(char[] chars)
    {
        return getCodes(chars, 0, chars.Length);
    }

    public sbyte[] getCodes(char[] chars, int charstart, int count)
    {
        sbyte[] result = new sbyte[count];
        this.convert(chars, charstart, result, 0, count);
        return result;
    }

    public string getName()
    {
        return name;
    }

    /// <summary>
    /// Printable ASCII is written as itself, except comma, hyphen and space, which get bracketed
    /// names. Anything else is written as hex, so 10 becomes "0xA".
    /// </summary>
    protected static void dumpChar(int i, StreamWriter w)
    {
        char c = (char)i;
        if (c == ',')
        {
            w.Write("[comma]");
        }
        else if (c == '-')
        {
            w.Write("[hyphen]");
        }
        else if (c == ' ')
        {
            w.Write("[space]");
        }
        else if (i > 32 && i < 127)
        {
            w.Write(c);
        }
        else
        {
            w.Write(String.Format("0x{0}", i.ToString("X")));
        }
    }

    /// <summary>
    /// When there is no exact match, BinarySearch returns the complement of the next larger key's
    /// index. With keys {0x00, 0x41, 0x5B}, searching 0x42 gives ~2, so the code returns
    /// rangeTypes[1], the class for 0x41. A character below the first key gets L.
    /// </summary>
    private sbyte getMappedChar(int index)
    {
        int i = Array.BinarySearch(rangeStarts, index);
        if (i < 0)
        {
            i = ~i;
            if (i == 0)
            {
                return L; // strong L
            }
            else if (i > rangeStarts.Length)
            {
                return rangeTypes[rangeStarts.Length - 1];
            }
            else
            {
                return rangeTypes[i - 1];
            }
        }
        else
        {
            return rangeTypes[i];
        }
    }

    public void dumpInfo(StreamWriter w)
    {
        w.Write(name);
        w.WriteLine();
        w.WriteLine();
    }

    /// <summary>
    /// Reads count characters from charStart and writes their classes from codeStart on. Both
    /// arrays must have room, or array indexing throws.
    /// </summary>
    public void convert(char[] chars, int charStart, sbyte[] codes, int codeStart, int count)
    {
        for (int i = 0; i < count; i++)
        {
            codes[codeStart + i] = getMappedChar(chars[charStart + i]);
        }
    }

    /// <summary>
    /// Output looks like "[0 L, 3 R]". The trailing ", " is trimmed only when codes is non-empty,
    /// so an empty array prints "[]". Each code indexes typenames, so it must be a valid index
    /// there.
    /// </summary>
    public void dumpCodes(StreamWriter w, sbyte[] codes)
    {
        StringBuilder b = new StringBuilder();
        b.Append("[");
        foreach (sbyte code in codes)
        {
            b.Append(code).Append(" ").Append(typenames[code]).Append(", ");
        }
        if (codes.Length > 0)
        {
            b.Length -= 2;
        }
        b.Append("]");
        w.WriteLine(b.ToString());
    }
}
