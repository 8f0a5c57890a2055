// Stand-in for the Unicode bidi reference class: resolves the levels of one paragraph and reorders it for display.
using System;
using System.Collections.Generic;

/// <summary>
/// A small form of the Unicode Bidirectional Algorithm (UAX #9): the paragraph level (P2-P3), weak
/// types (W1-W7), bracket pairs (N0), neutrals (N1-N2), implicit levels (I1-I2), trailing white
/// space (L1) and reversal per line (L2). Explicit embeddings and overrides are not applied: their
/// codes are left out as X9 says, and isolate marks count as neutrals. Bracket types are 0 none,
/// 1 opening, 2 closing; both brackets of a pair carry the same pair value.
/// </summary>
public class Bidi
{
    private const sbyte L = 0, LRE = 1, LRO = 2, R = 3, AL = 4, RLE = 5, RLO = 6, PDF = 7, EN = 8, ES = 9,
        ET = 10, AN = 11, CS = 12, NSM = 13, BN = 14, B = 15, S = 16, WS = 17, ON = 18, LRI = 19, RLI = 20,
        FSI = 21, PDI = 22;

    /// <summary>
    /// Class names indexed by class code.
    /// </summary>
    public static readonly string[] typenames = {
        "L", "LRE", "LRO", "R", "AL", "RLE", "RLO", "PDF", "EN", "ES", "ET", "AN", "CS", "NSM", "BN", "B",
        "S", "WS", "ON", "LRI", "RLI", "FSI", "PDI"
    };

    /// <summary>
    /// Paragraph level that asks for the level of the first strong character (0 when none).
    /// </summary>
    public static readonly sbyte implicitEmbeddingLevel = 2;

    private readonly sbyte[] initialTypes;
    private readonly sbyte paragraphLevel;
    private readonly sbyte[] levels;

    public Bidi(sbyte[] types, sbyte[] bracketTypes, int[] pairValues, sbyte level)
    {
        initialTypes = (sbyte[])types.Clone();
        paragraphLevel = level == implicitEmbeddingLevel ? FirstStrongLevel() : level;
        levels = ResolveLevels(bracketTypes, pairValues);
    }

    /// <summary>
    /// linebreaks holds the end of each line, the last one the text length. Entry i of the result
    /// is the index of the character shown at position i.
    /// </summary>
    public int[] getReordering(int[] linebreaks)
    {
        int[] result = new int[initialTypes.Length];
        int start = 0;
        foreach (int end in linebreaks)
        {
            sbyte[] lineLevels = LineLevels(start, end);
            int[] order = new int[end - start];
            sbyte highest = 0, lowestOdd = sbyte.MaxValue;
            for (int i = 0; i < order.Length; i++)
            {
                order[i] = start + i;
                highest = Math.Max(highest, lineLevels[i]);
                if ((lineLevels[i] & 1) == 1)
                    lowestOdd = Math.Min(lowestOdd, lineLevels[i]);
            }
            // L2: from the highest level down to the lowest odd one, reverse every run at that
            // level or above.
            for (int level = highest; level >= lowestOdd; level--)
            {
                for (int i = 0; i < order.Length; i++)
                {
                    if (lineLevels[i] < level)
                        continue;
                    int limit = i;
                    while (limit < order.Length && lineLevels[limit] >= level)
                        limit++;
                    Array.Reverse(order, i, limit - i);
                    i = limit;
                }
            }
            Array.Copy(order, 0, result, start, order.Length);
            start = end;
        }
        return result;
    }

    /// <summary>
    /// L1: separators, and white space before them or at the end of the line, go back to the
    /// paragraph level.
    /// </summary>
    private sbyte[] LineLevels(int start, int end)
    {
        sbyte[] lineLevels = new sbyte[end - start];
        Array.Copy(levels, start, lineLevels, 0, lineLevels.Length);
        bool trailing = true;
        for (int i = end - 1; i >= start; i--)
        {
            sbyte t = initialTypes[i];
            if (t == B || t == S)
            {
                lineLevels[i - start] = paragraphLevel;
                trailing = true;
            }
            else if (trailing && (t == WS || IsIsolateMark(t) || IsRemovedByX9(t)))
                lineLevels[i - start] = paragraphLevel;
            else
                trailing = false;
        }
        return lineLevels;
    }

    private sbyte FirstStrongLevel()
    {
        // P2: characters between an isolate mark and its PDI are skipped.
        int isolates = 0;
        foreach (sbyte t in initialTypes)
        {
            if (t == LRI || t == RLI || t == FSI)
                isolates++;
            else if (t == PDI && isolates > 0)
                isolates--;
            else if (isolates == 0 && t == L)
                return 0;
            else if (isolates == 0 && (t == R || t == AL))
                return 1;
        }
        return 0;
    }

    private sbyte[] ResolveLevels(sbyte[] bracketTypes, int[] pairValues)
    {
        // X9: the characters left in, as one run at the paragraph level; sos and eos are both the
        // embedding direction e.
        var seq = new List<int>();
        for (int i = 0; i < initialTypes.Length; i++)
        {
            if (!IsRemovedByX9(initialTypes[i]))
                seq.Add(i);
        }
        int m = seq.Count;
        sbyte[] t = new sbyte[m];
        for (int k = 0; k < m; k++)
            t[k] = IsIsolateMark(initialTypes[seq[k]]) ? ON : initialTypes[seq[k]];
        sbyte e = (paragraphLevel & 1) == 1 ? R : L;

        // W1: NSM takes the type before it.
        for (int k = 0; k < m; k++)
        {
            if (t[k] == NSM)
                t[k] = k == 0 ? e : t[k - 1];
        }
        // W2: EN after AL becomes AN. W3: AL becomes R.
        sbyte lastStrong = e;
        for (int k = 0; k < m; k++)
        {
            if (t[k] == L || t[k] == R || t[k] == AL)
                lastStrong = t[k];
            else if (t[k] == EN && lastStrong == AL)
                t[k] = AN;
        }
        for (int k = 0; k < m; k++)
        {
            if (t[k] == AL)
                t[k] = R;
        }
        // W4: one separator between two numbers of the same kind joins them.
        for (int k = 1; k < m - 1; k++)
        {
            if (t[k] == ES && t[k - 1] == EN && t[k + 1] == EN)
                t[k] = EN;
            else if (t[k] == CS && t[k - 1] == t[k + 1] && (t[k - 1] == EN || t[k - 1] == AN))
                t[k] = t[k - 1];
        }
        // W5: terminators next to EN become EN.
        for (int k = 0; k < m; k++)
        {
            if (t[k] != ET)
                continue;
            int limit = k;
            while (limit < m && t[limit] == ET)
                limit++;
            if ((k > 0 && t[k - 1] == EN) || (limit < m && t[limit] == EN))
            {
                for (int j = k; j < limit; j++)
                    t[j] = EN;
            }
            k = limit;
        }
        // W6: the separators and terminators left become ON.
        for (int k = 0; k < m; k++)
        {
            if (t[k] == ES || t[k] == ET || t[k] == CS)
                t[k] = ON;
        }
        // W7: EN after L becomes L.
        lastStrong = e;
        for (int k = 0; k < m; k++)
        {
            if (t[k] == L || t[k] == R)
                lastStrong = t[k];
            else if (t[k] == EN && lastStrong == L)
                t[k] = L;
        }

        ResolveBracketPairs(t, seq, e, bracketTypes, pairValues);

        // N1: neutrals between text of one direction take it (numbers count as R). N2: others
        // take e.
        for (int k = 0; k < m; k++)
        {
            if (!IsNeutral(t[k]))
                continue;
            int limit = k;
            while (limit < m && IsNeutral(t[limit]))
                limit++;
            sbyte before = k == 0 ? e : StrongDirection(t[k - 1]);
            sbyte after = limit == m ? e : StrongDirection(t[limit]);
            for (int j = k; j < limit; j++)
                t[j] = before == after ? before : e;
            k = limit;
        }

        // I1, I2.
        sbyte[] result = new sbyte[initialTypes.Length];
        for (int k = 0; k < m; k++)
        {
            int level = paragraphLevel;
            if ((level & 1) == 0)
                level += t[k] == R ? 1 : (t[k] == AN || t[k] == EN) ? 2 : 0;
            else
                level += (t[k] == L || t[k] == EN || t[k] == AN) ? 1 : 0;
            result[seq[k]] = (sbyte)level;
        }
        // Characters left out by X9 take the level of the character before them.
        for (int i = 0; i < result.Length; i++)
        {
            if (IsRemovedByX9(initialTypes[i]))
                result[i] = i == 0 ? paragraphLevel : result[i - 1];
        }
        return result;
    }

    /// <summary>
    /// N0: pairs brackets still typed ON (BD16, a stack of 63), then gives each pair, in order of
    /// its opening bracket, the direction found inside it: e if any strong type inside is e,
    /// otherwise the opposite one when the text before the pair has it too, otherwise e.
    /// </summary>
    private void ResolveBracketPairs(sbyte[] t, List<int> seq, sbyte e, sbyte[] bracketTypes, int[] pairValues)
    {
        var pairs = new List<int[]>();
        var openers = new List<int>();
        for (int k = 0; k < t.Length; k++)
        {
            int i = seq[k];
            if (t[k] != ON || bracketTypes[i] == 0)
                continue;
            if (bracketTypes[i] == 1)
            {
                if (openers.Count == 63)
                    break;
                openers.Add(k);
                continue;
            }
            for (int s = openers.Count - 1; s >= 0; s--)
            {
                if (pairValues[seq[openers[s]]] != pairValues[i])
                    continue;
                pairs.Add(new[] { openers[s], k });
                openers.RemoveRange(s, openers.Count - s);
                break;
            }
        }
        pairs.Sort((a, b) => a[0].CompareTo(b[0]));

        foreach (int[] pair in pairs)
        {
            sbyte found = ON;
            for (int k = pair[0] + 1; k < pair[1] && found != e; k++)
            {
                if (StrongDirection(t[k]) != ON)
                    found = StrongDirection(t[k]);
            }
            if (found == ON)
                continue;
            if (found != e)
            {
                sbyte before = e;
                for (int k = pair[0] - 1; k >= 0; k--)
                {
                    if (StrongDirection(t[k]) != ON)
                    {
                        before = StrongDirection(t[k]);
                        break;
                    }
                }
                if (before != found)
                    found = e;
            }
            foreach (int bracket in pair)
            {
                t[bracket] = found;
                // Marks that followed the bracket change with it.
                for (int k = bracket + 1; k < t.Length && initialTypes[seq[k]] == NSM; k++)
                    t[k] = found;
            }
        }
    }

    private static sbyte StrongDirection(sbyte t)
    {
        return t == L ? L : (t == R || t == AL || t == EN || t == AN) ? R : ON;
    }

    private static bool IsNeutral(sbyte t)
    {
        return t == B || t == S || t == WS || t == ON;
    }

    private static bool IsIsolateMark(sbyte t)
    {
        return t == LRI || t == RLI || t == FSI || t == PDI;
    }

    private static bool IsRemovedByX9(sbyte t)
    {
        return t == LRE || t == RLE || t == LRO || t == RLO || t == PDF || t == BN;
    }
}
