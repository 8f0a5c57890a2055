// String table read from the .strings format: "KEY" = "Value"; entries with // and /* */ comments.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

/// <summary>
/// Values take the escapes \n \t \r \0 \" \' \\ and \uXXXX (four hex digits); a string may not
/// span lines. A repeated key keeps its last value. Malformed text throws FormatException naming
/// the line.
/// </summary>
public class StringList
{
	private Dictionary<string, string> m_values = new Dictionary<string, string>();
	private string m_text;
	private int m_pos;
	private int m_line = 1;

	public static StringList Read(StreamReader reader)
	{
		return Read(reader.ReadToEnd());
	}

	public static StringList Read(string text)
	{
		var list = new StringList();
		list.m_text = text;
		string key;
		while (list.NextToken(out key) != StringListToken.Eof)
		{
			if (key == null)
				throw list.Error("a quoted key expected");
			list.Expect(StringListToken.Identity);
			string value = list.Expect(StringListToken.String);
			list.Expect(StringListToken.Semicolon);
			list.m_values[key] = value;
		}
		return list;
	}

	public bool TryGetValue(string key, out string value)
	{
		return m_values.TryGetValue(key, out value);
	}

	private string Expect(StringListToken expected)
	{
		string value;
		StringListToken token = NextToken(out value);
		if (token == StringListToken.Eof)
			throw Error(StringHelperStatusCode.UnexpectedEoF);
		if (token != expected)
			throw Error(token + " where " + expected + " was expected");
		return value;
	}

	/// <summary>
	/// Skips white space and comments; value is set for a String token only.
	/// </summary>
	private StringListToken NextToken(out string value)
	{
		StringListToken token;
		do
		{
			token = ReadToken(out value);
		}
		while (token == StringListToken.CommentLine || token == StringListToken.CommentMultiline);
		return token;
	}

	private StringListToken ReadToken(out string value)
	{
		value = null;
		while (m_pos < m_text.Length && char.IsWhiteSpace(m_text[m_pos]))
		{
			if (m_text[m_pos++] == '\n')
				m_line++;
		}
		if (m_pos >= m_text.Length)
			return StringListToken.Eof;

		char c = m_text[m_pos++];
		char next = m_pos < m_text.Length ? m_text[m_pos] : '\0';
		if (c == ';')
			return StringListToken.Semicolon;
		if (c == '=')
			return StringListToken.Identity;
		if (c == '"')
		{
			value = ReadString();
			return StringListToken.String;
		}
		if (c == '/' && next == '/')
		{
			while (m_pos < m_text.Length && m_text[m_pos] != '\n')
				m_pos++;
			return StringListToken.CommentLine;
		}
		if (c == '/' && next == '*')
		{
			int end = m_text.IndexOf("*/", m_pos + 1, StringComparison.Ordinal);
			if (end < 0)
				throw Error(StringHelperStatusCode.UnexpectedEoF);
			for (; m_pos < end + 2; m_pos++)
			{
				if (m_text[m_pos] == '\n')
					m_line++;
			}
			return StringListToken.CommentMultiline;
		}
		return StringListToken.Invalid;
	}

	/// <summary>
	/// Reads from after the opening quote up to and past the closing one.
	/// </summary>
	private string ReadString()
	{
		var result = new StringBuilder();
		while (true)
		{
			if (m_pos >= m_text.Length)
				throw Error(StringHelperStatusCode.UnexpectedEoF);
			char c = m_text[m_pos++];
			if (c == '"')
				return result.ToString();
			if (c == '\n' || c == '\r')
				throw Error(StringHelperStatusCode.UnexpectedNewLine);
			if (c != '\\')
			{
				result.Append(c);
				continue;
			}

			if (m_pos >= m_text.Length)
				throw Error(StringHelperStatusCode.UnexpectedEoF);
			c = m_text[m_pos++];
			switch (c)
			{
				case 'n': result.Append('\n'); break;
				case 't': result.Append('\t'); break;
				case 'r': result.Append('\r'); break;
				case '0': result.Append('\0'); break;
				case '"':
				case '\'':
				case '\\': result.Append(c); break;
				case 'u':
				case 'U':
					int digits = 0;
					while (digits < 4 && m_pos + digits < m_text.Length && Uri.IsHexDigit(m_text[m_pos + digits]))
						digits++;
					if (digits < 4)
						throw Error(StringHelperStatusCode.TooShortEscapedChar);
					result.Append((char)int.Parse(m_text.Substring(m_pos, 4), NumberStyles.HexNumber));
					m_pos += 4;
					break;
				default:
					throw Error(StringHelperStatusCode.UnknownEscapedChar);
			}
		}
	}

	private FormatException Error(object reason)
	{
		return new FormatException(string.Format("StringList: {0} at line {1}", reason, m_line));
	}
}
