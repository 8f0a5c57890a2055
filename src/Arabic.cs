/*
 * Rewrites a string so each letter in LINK_MAP_RANGE becomes the form chosen for its place in a
 * word: isolated, final, initial or medial. process and linkText return null or empty input as is
 * and pass a StringBuilder to internalLinkText. internalLinkText walks the builder once and writes
 * results in place. It picks each letter's form from the letter before it and from the next
 * character that is not a transparent mark. A lam followed by an alef merges into one character,
 * so linkText trims the tail by the count internalLinkText returns.
 */
using System;
using System.Text;



public static class Arabic
{
	/// <summary>
	/// Joining class of a letter: NONE joins neither side, BEFORE joins only the letter before it,
	/// DUAL joins both sides, and CAUSING joins both sides but is written unchanged.
	/// </summary>
	private enum Position
	{
		NONE,
		BEFORE,
		DUAL,
		CAUSING
	}

	/// <summary>
	/// The values 0 to 3 serve as offsets into the form tables and as bit flags, so their order
	/// must not change.
	/// </summary>
	private enum ArType
	{
		ISOLATED,
		FINAL,
		INITIAL,
		MEDIAL
	}

	private static char LAM_CHAR = (char) 1604;
	/// <summary>
	/// Inclusive bounds; LINK_MAP and CHAR_LINK_TYPE are indexed by ch minus the lower bound, so
	/// each needs one entry per code in the range.
	/// </summary>
	private static char[] LINK_MAP_RANGE = new char[] {(char) 1569, (char) 1610};
	private static char[] LINK_MAP = new char[] {(char) 65152, (char) 65153, (char) 65155, (char) 65157, (char) 65159, (char) 65161, (char) 65165, (char) 65167, (char) 65171, (char) 65173, (char) 65177, (char) 65181, (char) 65185, (char) 65189, (char) 65193, (char) 65195, (char) 65197, (char) 65199, (char) 65201, (char) 65205, (char) 65209, (char) 65213, (char) 65217, (char) 65221, (char) 65225, (char) 65229, (char) 1595, (char) 1596, (char) 1597, (char) 1598, (char) 1599, (char) 1600, (char) 65233, (char) 65237, (char) 65241, (char) 65245, (char) 65249, (char) 65253, (char) 65257, (char) 65261, (char) 65263, (char) 65265};
	private static char[] UNLINK_MAP_RANGE = new char[] {(char) 65152, (char) 65268};
	private static char[] UNLINK_MAP = new char[] {(char) 1569, (char) 1570, (char) 1570, (char) 1571, (char) 1571, (char) 1572, (char) 1572, (char) 1573, (char) 1573, (char) 1574, (char) 1574, (char) 1574, (char) 1574, (char) 1575, (char) 1575, (char) 1576, (char) 1576, (char) 1576, (char) 1576, (char) 1577, (char) 1577, (char) 1578, (char) 1578, (char) 1578, (char) 1578, (char) 1579, (char) 1579, (char) 1579, (char) 1579, (char) 1580, (char) 1580, (char) 1580, (char) 1580, (char) 1581, (char) 1581, (char) 1581, (char) 1581, (char) 1582, (char) 1582, (char) 1582, (char) 1582, (char) 1583, (char) 1583, (char) 1584, (char) 1584, (char) 1585, (char) 1585, (char) 1586, (char) 1586, (char) 1587, (char) 1587, (char) 1587, (char) 1587, (char) 1588, (char) 1588, (char) 1588, (char) 1588, (char) 1589, (char) 1589, (char) 1589, (char) 1589, (char) 1590, (char) 1590, (char) 1590, (char) 1590, (char) 1591, (char) 1591, (char) 1591, (char) 1591, (char) 1592, (char) 1592, (char) 1592, (char) 1592, (char) 1593, (char) 1593, (char) 1593, (char) 1593, (char) 1594, (char) 1594, (char) 1594, (char) 1594, (char) 1601, (char) 1601, (char) 1601, (char) 1601, (char) 1602, (char) 1602, (char) 1602, (char) 1602, (char) 1603, (char) 1603, (char) 1603, (char) 1603, (char) 1604, (char) 1604, (char) 1604, (char) 1604, (char) 1605, (char) 1605, (char) 1605, (char) 1605, (char) 1606, (char) 1606, (char) 1606, (char) 1606, (char) 1607, (char) 1607, (char) 1607, (char) 1607, (char) 1608, (char) 1608, (char) 1609, (char) 1609, (char) 1610, (char) 1610, (char) 1610, (char) 1610};
	private static char[] LAMALEF_LINK_MAP_RANGE = new char[] {(char) 1570, (char) 1575};
	/// <summary>
	/// Indexed by the alef code minus LAMALEF_LINK_MAP_RANGE[0]; only the entries at the four alef
	/// offsets 0, 1, 3 and 5 are reached.
	/// </summary>
	private static char[] LAMALEF_LINK_MAP = new char[] {(char) 65269, (char) 65271, (char) 1572, (char) 65273, (char) 1574, (char) 65275};
	private static char[] LAMALEF_UNLINK_MAP_RANGE = new char[] {(char) 65269, (char) 65276};
	private static char[] LAMALEF_UNLINK_MAP = new char[] {(char) 1570, (char) 1570, (char) 1571, (char) 1571, (char) 1573, (char) 1573, (char) 1575, (char) 1575};
	private static Position[] CHAR_LINK_TYPE = new Position[] {Position.NONE, Position.BEFORE, Position.BEFORE, Position.BEFORE, Position.BEFORE, Position.DUAL, Position.BEFORE, Position.DUAL, Position.BEFORE, Position.DUAL, Position.DUAL, Position.DUAL, Position.DUAL, Position.DUAL, Position.BEFORE, Position.BEFORE, Position.BEFORE, Position.BEFORE, Position.DUAL, Position.DUAL, Position.DUAL, Position.DUAL, Position.DUAL, Position.DUAL, Position.DUAL, Position.DUAL, Position.NONE, Position.NONE, Position.NONE, Position.NONE, Position.NONE, Position.CAUSING, Position.DUAL, Position.DUAL, Position.DUAL, Position.DUAL, Position.DUAL, Position.DUAL, Position.DUAL, Position.BEFORE, Position.DUAL, Position.DUAL};

	static bool isAlefChar (char ch)
	{
		return ch == (char) 1570 || ch == (char) 1571 || ch == (char) 1573 || ch == (char) 1575;
	}

	static bool isLamChar (char ch)
	{
		return ch == LAM_CHAR;
	}

	static bool isLamAlefChar (char ch)
	{
		return ch >= (char) 65269 && ch <= (char) 65276;
	}

	static bool isTransparentChar (char ch)
	{
		return ch >= (char) 1611 && ch <= (char) 1630;
	}

	static bool inLinkRange (char ch)
	{
		return ch >= LINK_MAP_RANGE[0] && ch <= LINK_MAP_RANGE[1];
	}

	static bool inUnlinkRange (char ch)
	{
		return (ch >= UNLINK_MAP_RANGE[0] && ch <= UNLINK_MAP_RANGE[1]) || isLamAlefChar (ch);
	}

	static bool isLinkableBefore (char ch)
	{
		if (!inLinkRange (ch)) {
			return false;
		}
		Position position = CHAR_LINK_TYPE[ch - LINK_MAP_RANGE[0]];
		return position == Position.BEFORE || position == Position.DUAL || position == Position.CAUSING;
	}

	static bool isLinkableAfter (char ch)
	{
		if (!inLinkRange (ch)) {
			return false;
		}
		Position position = CHAR_LINK_TYPE[ch - LINK_MAP_RANGE[0]];
		return position == Position.DUAL || position == Position.CAUSING;
	}

	static Position getCharLinkType (char ch)
	{
		if (!inLinkRange(ch))
			return Position.NONE;
		int charIndex = ch - LINK_MAP_RANGE[0];
		return CHAR_LINK_TYPE[charIndex];
	}

	static char linkChar (char ch, ArType type)
	{
		if (!inLinkRange (ch)) {
			return ch;
		}
		int index = ch - LINK_MAP_RANGE[0];
		switch (CHAR_LINK_TYPE [index]) {
		case Position.BEFORE:
			// A letter that joins only backwards has two forms: type % 2 turns INITIAL (2) into
			// ISOLATED (0) and MEDIAL (3) into FINAL (1).
			return (char)(LINK_MAP [index] + (int)type % 2);
		case Position.DUAL:
			// DUAL letters have four consecutive forms; e.g. code 1576 is index 7, DUAL, so MEDIAL
			// gives LINK_MAP[7] + 3 = 65170.
			return (char)(LINK_MAP [index] + (int)type);
		case Position.NONE:
			return LINK_MAP [index];
		}
		// CAUSING falls through and keeps the original code.
		return ch;
	}

	static char linkLamAlef (char ch, ArType type)
	{
		if (!isAlefChar (ch)) {
			return ch;
		}
		int index = ch - LAMALEF_LINK_MAP_RANGE[0];
		// Merged forms come in pairs, so only ISOLATED or FINAL results, as in linkChar's BEFORE
		// case.
		return (char)(LAMALEF_LINK_MAP [index] + (int)type % 2);
	}

	static char unlinkChar (char ch)
	{
		if (!inUnlinkRange (ch)) {
			return ch;
		}
		int index = ch - UNLINK_MAP_RANGE[0];
		return UNLINK_MAP [index];
	}

	static char unlinkLamAlef (char ch)
	{
		if (!isLamAlefChar (ch)) {
			return ch;
		}
		int index = ch - LAMALEF_UNLINK_MAP_RANGE[0];
		return LAMALEF_UNLINK_MAP [index];
	}

	static int internalLinkText (ref StringBuilder s)
	{
		// Characters dropped by lam-alef merges; results go to i - removed, so the write position
		// trails the read position.
		int removed = 0;
		ArType prevType = ArType.ISOLATED;
    	for (int i = 0; i < s.Length; i++) {
			char c = s[i];
			// A CAUSING character is kept as is, and setting prevType to MEDIAL makes the next
			// letter join back to it.
			if (getCharLinkType (c) == Position.CAUSING) {
				s[i - removed] = c;
				prevType = ArType.MEDIAL;
			} else {
				int j = i + 1;
				// The scan stops at the last index, so j can still point at a mark there; when c
				// is last, j is s.Length and no lookahead happens.
				while (j < s.Length - 1) {
					if (!isTransparentChar (s [j])) {
						break;
					}
					j++;
				}
				// A letter joins back only when the previous one joined forward (INITIAL or
				// MEDIAL).
				ArType arType = prevType == ArType.INITIAL || prevType == ArType.MEDIAL ? ArType.FINAL : ArType.ISOLATED;
				if (j < s.Length) {
					if (isLamChar (c) && isAlefChar (s [j])) {
						s [i - removed] = linkLamAlef (s [j], arType);
						prevType = arType;
						// Both letters and any marks between them collapse into one output
						// character; the marks are dropped and i jumps to the alef.
						removed += j - i;
						i = j;
						continue;
					}
					if (isLinkableAfter (c) && isLinkableBefore (s [j])) {
						// Adds the forward join as a flag: ISOLATED (0) | INITIAL (2) = INITIAL,
						// and FINAL (1) | INITIAL (2) = MEDIAL (3).
						arType |= ArType.INITIAL;
					}
				}
				s [i - removed] = linkChar (c, arType);
				// A transparent mark keeps the join of the letter before it.
				if (!isTransparentChar (c))
					prevType = arType;
			}
		}
		return removed;
	}

	static string linkText (string s)
	{
		if (String.IsNullOrEmpty (s)) {
			return s;
		}
		StringBuilder stringBuilder = new StringBuilder (s);
		int removed = internalLinkText (ref stringBuilder);
		// Cuts off the leftover tail from the in-place compaction.
		stringBuilder.Length -= removed;
		return stringBuilder.ToString ();
	}

	public static string process(string str)
	{
		if (string.IsNullOrEmpty(str))
		{
			return str;
		}
		
		return linkText(str);
	}
}
