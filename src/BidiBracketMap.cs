/*
 * Loads a bracket table from a binary file and answers per-character lookups for the bidi
 * reorderer. Each record is three bytes read as ASCII: the bracket character, its paired character
 * and a signed type byte. A repeated character keeps its last record.
 */
using System.IO;
using System.Text;
using System.Collections.Generic;

public class BidiBracketMap
{
    private Dictionary<char, sbyte> types;
    private Dictionary<char, char> pairs;

    public BidiBracketMap(string filename)
    {
        types = new Dictionary<char, sbyte>();
        pairs = new Dictionary<char, char>();

        using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
        using (BinaryReader br = new BinaryReader(fs, Encoding.ASCII))
        {
            // Reads whole records until the end of the file.
            while (br.BaseStream.Position != br.BaseStream.Length)
            {
                char ch = br.ReadChar();
                char paired = br.ReadChar();
                pairs[ch] = paired;
                sbyte t = (sbyte)br.ReadByte();
                types[ch] = t;
            }
        }
    }
    
    public sbyte getBracketType(char ch)
    {
        // Characters missing from the table get type 0.
        if (!types.ContainsKey(ch))
            return 0;
        
        return types[ch];
    }

    public char getPairedBracket(char ch)
    {
        // Throws KeyNotFoundException for a character that is not in the table.
        return pairs[ch];
    }

    public int[] getBracketValues(string str)
    {
        int[] values = new int[str.Length];
        // Values are UTF-16 code units, so '(' becomes 40; a closing bracket takes its opening
        // bracket's value, so both of a pair share one.
        for (int i = 0; i < str.Length; i++)
            values[i] = getBracketType(str[i]) == 2 ? getPairedBracket(str[i]) : str[i];

        return values;
    }

    public sbyte[] getBracketTypes(string str)
    {
        sbyte[] types = new sbyte[str.Length];
        for (int i = 0; i < str.Length; i++)
            types[i] = getBracketType(str[i]);

        return types;
    }
}
