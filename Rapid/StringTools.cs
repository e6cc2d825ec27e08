using System.Text;

namespace Rapid
{
    /// <summary>
    /// String helpers and the character readers of the text parsers. The readers move an index
    /// through the text and stop on the character that ended them.
    /// </summary>
    public static class StringTools
    {
        public static bool IsWhiteSpaceOrNewLine( char c ) {
            return char.IsWhiteSpace(c);
        }

        /// <summary>
        /// True for null, empty or only white space.
        /// </summary>
        public static bool IsCompleteWhiteSpace( string text ) {
            if ( text == null ) {
                return true;
            }
            for ( int i = 0; i < text.Length; ++i ) {
                if ( !char.IsWhiteSpace(text[i]) ) {
                    return false;
                }
            }
            return true;
        }

        public static bool IsPrintAndNotWhite( char c ) {
            return !char.IsControl(c) && !char.IsWhiteSpace(c);
        }

        /// <summary>
        /// '0'..'9' give 0..9, any other character -1.
        /// </summary>
        public static int ToDigit( char c ) {
            return ( c >= '0' && c <= '9' ) ? c - '0' : -1;
        }

        public static string CapitalizeWord( string word ) {
            if ( string.IsNullOrEmpty(word) ) {
                return word;
            }
            return char.ToUpperInvariant(word[0]) + word.Substring(1);
        }

        public static bool StartsWithAnyCase( this string text, string start ) {
            return text.StartsWith( start, System.StringComparison.OrdinalIgnoreCase );
        }

        /// <summary>
        /// For a mark at index start, finds the closing mark: segment is the text between them and
        /// the result the closing mark's index. Without a closing mark, segment is empty and the
        /// result is start.
        /// </summary>
        public static int ExtractBetween( string text, out string segment, char mark, int start ) {
            int end = text.IndexOf( mark, start + 1 );
            if ( end < 0 ) {
                segment = string.Empty;
                return start;
            }
            segment = text.Substring( start + 1, end - start - 1 );
            return end;
        }

        /// <summary>
        /// Appends text[i] onwards to builder until the stop character, leaving i on it; with
        /// skipWhiteSpace, white space is not appended. False when the text ended first.
        /// </summary>
        public static bool ReadUntil( StringBuilder builder, ref int i, int length, string text, char stop, bool skipWhiteSpace ) {
            for ( ; i < length; ++i ) {
                char c = text[i];
                if ( c == stop ) {
                    return true;
                }
                if ( !skipWhiteSpace || !char.IsWhiteSpace(c) ) {
                    builder.Append(c);
                }
            }
            return false;
        }

        /// <summary>
        /// ReadUntil that appends in lower case.
        /// </summary>
        public static bool ReadLowerCaseUntil( StringBuilder builder, ref int i, int length, string text, char stop, bool skipWhiteSpace ) {
            for ( ; i < length; ++i ) {
                char c = text[i];
                if ( c == stop ) {
                    return true;
                }
                if ( !skipWhiteSpace || !char.IsWhiteSpace(c) ) {
                    builder.Append( char.ToLowerInvariant(c) );
                }
            }
            return false;
        }

        /// <summary>
        /// ReadUntil that stops on any character of stops.
        /// </summary>
        public static bool ReadUntilAny( StringBuilder builder, ref int i, int length, string text, string stops, bool skipWhiteSpace ) {
            for ( ; i < length; ++i ) {
                char c = text[i];
                if ( stops.IndexOf(c) >= 0 ) {
                    return true;
                }
                if ( !skipWhiteSpace || !char.IsWhiteSpace(c) ) {
                    builder.Append(c);
                }
            }
            return false;
        }

        /// <summary>
        /// Moves i to the next stop character (or to the end); false when there is none.
        /// </summary>
        public static bool ScanUntil( string text, ref int i, char stop ) {
            for ( ; i < text.Length; ++i ) {
                if ( text[i] == stop ) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves i to the next '\n' or '\r' (or to the end).
        /// </summary>
        public static void ScanUntilNewline( string text, ref int i ) {
            for ( ; i < text.Length; ++i ) {
                if ( text[i] == '\n' || text[i] == '\r' ) {
                    return;
                }
            }
        }

        /// <summary>
        /// True on '\n' or '\r'; on "\r\n" i moves to the '\n'.
        /// </summary>
        public static bool IsNewlineAtIndex( string text, ref int i ) {
            if ( text[i] == '\n' ) {
                return true;
            }
            if ( text[i] == '\r' ) {
                if ( i + 1 < text.Length && text[i + 1] == '\n' ) {
                    ++i;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// "line L, column C" of index i, both counted from 1.
        /// </summary>
        public static string LineInfoAtIndex( string text, int i ) {
            int line = 1;
            int column = 1;
            for ( int k = 0; k < i && k < text.Length; ++k ) {
                if ( text[k] == '\n' ) {
                    ++line;
                    column = 1;
                }
                else {
                    ++column;
                }
            }
            return "line " + line + ", column " + column;
        }

        public static bool EqualsString( StringBuilder builder, string text ) {
            if ( builder.Length != text.Length ) {
                return false;
            }
            for ( int i = 0; i < text.Length; ++i ) {
                if ( builder[i] != text[i] ) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The builder's text without the given characters at either end.
        /// </summary>
        public static string ToStringTrimmed( StringBuilder builder, string trimChars ) {
            return builder.ToString().Trim( trimChars.ToCharArray() );
        }
    }
}
