/*
 * Internal enums for a string-list reader: the kinds of token it can meet, and the result codes
 * for a parse, including failures on escaped characters and unexpected line or file ends.
 */
using System;
using UnityEngine;

using StringIntPair = System.Collections.Generic.KeyValuePair<string, int>;
using StringStringPair = System.Collections.Generic.KeyValuePair<string, string>;


internal enum StringListToken {
    Invalid,
    Eof,
    String,
    Semicolon,
    Identity,
    CommentLine,
    CommentMultiline
}

internal enum StringHelperStatusCode {
    Success,
    UnexpectedEoF,
    UnexpectedNewLine,
    UnknownEscapedChar,
    TooShortEscapedChar,
    TooLongEscapedChar
}
