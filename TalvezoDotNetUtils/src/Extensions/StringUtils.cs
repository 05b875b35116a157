using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Talvezo.DotNet.Utils.Extensions
{
    public static class StringUtils
    {
        /// <summary>
        /// Trims only the ends, so inner spaces or line breaks fail the regex. An empty or
        /// all-space string has length 0, passes both checks and returns true. The pattern allows
        /// up to three '=' while only the length is tested, so "abc=" style padding is not verified
        /// against the data.
        /// </summary>
        public static bool IsBase64(this string base64String)
        {
            if (base64String == null)
            {
                return false;
            }

            // Remove white spaces, line breaks, and trim the string
            base64String = base64String.Trim();

            // Check if the length is a multiple of 4
            if (base64String.Length % 4 != 0)
            {
                return false;
            }

            // Check for valid base64 characters and padding
            string pattern = @"^[a-zA-Z0-9\+/]*={0,3}$";
            bool isBase64 = Regex.IsMatch(base64String, pattern, RegexOptions.None);

            return isBase64;
        }

        /// <summary>
        /// Compares string to another string, case insensitive.
        /// <param name="s">The string instance.</param>
        /// <param name="s2">The string to compare.</param>
        /// <returns>True if identical, False if not.</returns>
        /// </summary>
        public static bool CmpNoCase(this string s, string s2)
        {
            if (s == null)
            {
                return false;
            }
            // A null s2 against a non-null s returns false, while a null s returns false before
            // the comparison.
            return string.Compare(s, s2, comparisonType: StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// Has the string been found in the source string, case insensitive.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <param name="s2">The string to compare.</param>
        /// <returns>True if string was found in source, False if not.</returns>
        public static bool ContainsNoCase(this string s, string s2)
        {
            if (s == null)
            {
                return false;
            }
            // A null s2 throws ArgumentNullException; only a null s is guarded.
            return s.IndexOf(s2, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Compares ending of string instance to another string.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <param name="s2">The string to compare.</param>
        /// <returns>True if ending, False if not.</returns>
        public static bool EndsNoCase(this string s, string s2)
        {
            if (s == null)
            {
                return false;
            }
            return s.EndsWith(s2, StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool StartsWithNoCase(this string s, string str)
        {
            if (s == null)
            {
                return false;
            }
            return s.StartsWith(str, StringComparison.InvariantCultureIgnoreCase);
        }

        public static string NewUniqueNameHashcodeBased(this string justName)
        {
            if (string.IsNullOrWhiteSpace(justName))
            {
                return justName;
            }

            // string.GetHashCode is not stable across processes or runtimes on every platform, so
            // the prefix must not be persisted and compared later. Equal names always get the same
            // prefix within one process, so this does not make two equal inputs distinct.
            int hashCodeTimeStamp = justName.GetHashCode();
            // Only plain spaces become dashes; tabs and other whitespace stay. The trim runs after
            // the replace, so leading or trailing spaces have already turned into dashes and are
            // not removed.
            string guidNoDashes = justName.Replace(" ", "-");
            guidNoDashes = guidNoDashes.Trim();

            return $"{hashCodeTimeStamp}_{guidNoDashes}";
        }

        public static string ClearQuotes(this string s)
        {
            if (IsNullOrWhiteSpace(s))
            {
                return s;
            }
            return s.Replace("\"", "");
        }

        /// <summary>
        /// Finds the starting index of the first occurrence of string pattern not case sensitive
        /// </summary>
        /// <param name="s">The string.</param>
        /// <param name="s2">The string to search.</param>
        /// <returns>The Starting index where the string pattern was found, if not found -1</returns>
        public static int IndexNoCase(this string s, string s2)
        {
            if (s == null)
            {
                return -1;
            }
            return s.IndexOf(s2, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Finds the starting index of the first occurrence of string pattern not case sensitive
        /// </summary>
        /// <param name="s">The string.</param>
        /// <param name="s2">The string to search.</param>
        /// <param name="startIndex">The index at which to start looking for string</param>
        /// <returns>The Starting index where the string pattern was found, if not found -1</returns>
        public static int IndexNoCase(this string s, string s2, int startIndex)
        {
            if (s == null)
            {
                return -1;
            }
            // startIndex must lie within 0 to s.Length, or IndexOf throws.
            return s.IndexOf(s2, startIndex, StringComparison.InvariantCultureIgnoreCase);
        }

        public static string RemoveSurroundingQuotes(this string input)
        {
            // Throws on null. Removes a single pair only; a lone "\"" is not a pair and is kept.
            if (input.Length > 1 && input.StartsWith("\"") && input.EndsWith("\""))
            {
                input = input.Substring(1, input.Length - 2);
            }
            return input;
        }

        public static string ProperCase(this string s)
        {
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(s.ToLower());
        }

        /// <summary>
        /// To title case of the given culture
        /// </summary>
        public static string ProperCase(this string s, CultureInfo cultureInfo)
        {
            return cultureInfo.TextInfo.ToTitleCase(s.ToLower());
        }

        public static string Capitalize(this string s)
        {
            // Check for empty string.
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            // Upper case the first non-space char if it is lower case.
            var chars = s.ToCharArray();
            for (var i = 0; i < chars.Length; i++)
            {
                if (chars[i] != ' ')
                {
                    if (char.IsLower(chars[i]))
                    {
                        chars[i] = char.ToUpper(chars[i]);
                        return new string(chars);
                    }
                    else
                    {
                        return s;
                    }
                }
            }
            return s;
        }

        /// <summary>
        /// Indicates whether a specified string is null, empty, or consists only of white-space characters.
        /// </summary>
        public static bool IsNullOrWhiteSpace(this string s)
        {
            return string.IsNullOrWhiteSpace(s);
        }

        private static string UnicodeToUTF8(this string from)
        {
            // Each UTF-8 byte becomes one char, so a non-ASCII character turns into two or more
            // chars.
            return new string(Encoding.UTF8.GetBytes(from).Select(b => (char)b).ToArray());
        }

        /// <summary>
        /// Checks if a string is a valid JSON string.
        /// </summary>
        public static bool IsValidJson(this string json)
        {
            json = json.Trim();
            // Looks only at the first and last characters; the content in between is never parsed.
            // A null input throws on Trim.
            return (json.StartsWith("{") && json.EndsWith("}")) || // Object
                   (json.StartsWith("[") && json.EndsWith("]"));   // Array
        }

        /// <summary>
        /// Checks if this string contains one of a series of strings, case insensitive.
        /// </summary>
        public static bool ContainsAnyNoCase(this string str, params string[] values)
        {
            // Blank entries in values are skipped, so a search made only of blank strings returns
            // false rather than matching everything.
            if (!string.IsNullOrWhiteSpace(str) && values.Length > 0)
            {
                return values.Where(value => !string.IsNullOrWhiteSpace(value))
                    .Any(value => str.IndexOf(value, StringComparison.InvariantCultureIgnoreCase) > -1);
            }
            return false;
        }

        public static bool ContainsAny(this string str, params Regex[] values)
        {
            if (!string.IsNullOrWhiteSpace(str) && values.Length > 0)
            {
                return values.Any(value => value.IsMatch(str));
            }
            return false;
        }

        /// <summary>
        /// Implement the Javascript map().join() function.
        /// </summary>
        public static string MapJoin<T>(this IEnumerable<T> values, string format, string separator = ",")
        {
            var sb = new StringBuilder();
            var first = true;
            foreach (var value in values)
            {
                if (!first)
                {
                    sb.Append(separator);
                }
                // format is a composite format string with {0} as the value, for example "'{0}'"
                // yields 'a','b'.
                sb.AppendFormat(format, value);
                first = false;
            }
            return sb.ToString();
        }

        public static string MapJoin<TSource, TMap>(this IEnumerable<TSource> values, Func<TSource, TMap> map, string separator = ",")
        {
            var sb = new StringBuilder();
            var first = true;
            foreach (var value in values)
            {
                if (!first)
                {
                    sb.Append(separator);
                }
                sb.Append(map(value));
                first = false;
            }
            return sb.ToString();
        }

        /// <summary>
        /// There is an algorithm to make sure all users names are unique.
        /// In case the many name is separated by comma (,) it will search for duplications 
        /// and will remove them.
        /// </summary>
        public static string RemoveDuplicateWords(this string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }

            var words = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            // Words are runs of \w, compared case-insensitively; a repeat is replaced by an empty
            // string, but its surrounding separators stay. "Ann, Bob, ann" becomes "Ann, Bob, ",
            // leaving the trailing comma and space.
            return Regex.Replace(name, @"\w+", m => words.Add(m.Value) ? m.Value : string.Empty);
        }

        /// <summary>
        /// Function cuts the input value to fewer than maxCount characters,
        /// then trims it and normalizes its white spaces.
        /// </summary>
        public static string CutStringAndTrimIfNeeded(this string value, int maxCount)
        {
            if (maxCount == 0)
            {
                return "";
            }
            // A null value goes through here, and GetNonEmptyTrimmedValue turns it into an empty
            // string instead of throwing.
            if (string.IsNullOrWhiteSpace(value) || value.Length < maxCount)
            {
                return value.GetTrimmedAndSpaceNormalizedValue();
            }
            else
            {
                // Keeps maxCount - 1 characters, not maxCount: with maxCount 10 and a 12-char
                // value the result has at most 9 chars before trimming. A value of exactly
                // maxCount chars is also cut, to maxCount - 1. A negative maxCount throws in
                // Substring.
                return value.Substring(0, maxCount - 1).GetTrimmedAndSpaceNormalizedValue();
            }
        }

        public static string CutStringIfNeeded(this string value, int maxCount)
        {
            if (maxCount == 0)
            {
                return "";
            }
            // Null and whitespace-only values come back unchanged, so a long run of spaces is
            // never cut.
            if (string.IsNullOrWhiteSpace(value) || value.Length < maxCount)
            {
                return value;
            }
            else
            {
                // Same rule as the trimmed variant: maxCount 5 on "abcdefg" gives "abcd", four
                // characters, and a value of exactly five chars becomes four.
                return value.Substring(0, maxCount - 1);
            }
        }

        public static string CutStringIfNeededReverse(this string value, int maxCount)
        {
            if (maxCount == 0)
            {
                return "";
            }
            if (string.IsNullOrWhiteSpace(value) || value.Length < maxCount)
            {
                return value;
            }
            else
            {
                // Unlike the forward cut this keeps exactly maxCount characters from the end:
                // maxCount 3 on "abcdef" gives "def".
                return value.Substring(value.Length - maxCount);// when maxCount = 1 should return only last char
            }
        }

        public static string GetNonEmptyTrimmedValue(this string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value.Trim(); // Trim empty values could be returned also by GSheets (when a value has a "space").
            }

            return string.Empty;
        }

        public static string GetValueOrEmpty(this string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            return "";
        }

        public static string GetTrimmedAndSpaceNormalizedValue(this string value)
        {
            value = GetNonEmptyTrimmedValue(value);
            // GetNonEmptyTrimmedValue never returns null, so this null branch is never taken.
            return value == null ? string.Empty : NormalizeWhitespace(value);
        }

        public static string NormalizeWhitespace(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var sb = new StringBuilder(value.Length);
            bool wasSpace = false;

            foreach (char c in value)
            {
                if (char.IsWhiteSpace(c))
                {
                    if (!wasSpace)
                    {
                        sb.Append(' '); // Append a single space
                        wasSpace = true;
                    }
                }
                else
                {
                    sb.Append(c); // Append non-space characters as-is
                    wasSpace = false;
                }
            }

            return sb.ToString();
        }

        public static string ToBase64(this string str, Encoding encoding)
        {
            if (encoding == null)
            {
                encoding = Encoding.UTF8;
            }
            var bytes = encoding.GetBytes(str);
            var base64Str = Convert.ToBase64String(bytes);
            return base64Str;
        }

        public static string FromBase64(this string str, Encoding encoding)
        {
            if (encoding == null)
            {
                encoding = Encoding.UTF8;
            }
            // Throws FormatException on text that is not valid Base64; a null encoding falls back
            // to UTF-8.
            var bytes = Convert.FromBase64String(str);
            var plainStr = encoding.GetString(bytes);
            return plainStr;
        }

        public static string SafeJoin<T>(IEnumerable<T> values, string sep = ",")
        {
            if (values != null)
            {
                return string.Join(sep, values);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Whitespace runs are collapsed by NormalizeWhitespace and a pattern inside Slugyfy rather
        /// than by this regex.
        /// </summary>
        private static readonly Regex _spacesPattern = new Regex(@"\s+");

        public static uint ToUInt(this string text, uint def)
        {
            if (!uint.TryParse(text, out uint value))
            {
                return def;
            }
            return value;
        }

        public static ulong ToULong(this string text, ulong def)
        {
            if (!ulong.TryParse(text, out ulong value))
            {
                return def;
            }
            return value;
        }

        /// <summary>
        /// Adds the UTF-16 code unit values: "AB" gives 65 + 66 = 131. Different strings can give
        /// the same sum.
        /// </summary>
        public static long GetLettersSumValue(string revStr)
        {
            long sum = 0;
            foreach (char c in revStr)
            {
                sum += c;
            }
            return sum;
        }

        /// <summary>
        /// The search text is regex-escaped and each '$' in the replacement is doubled, so both are
        /// taken literally; "a$1" is inserted as "a$1", not as a group reference.
        /// </summary>
        public static string ReplaceCaseInsensitive(this string input, string search, string replacement)
        {
            string result = Regex.Replace(
                input,
                Regex.Escape(search),
                replacement.Replace("$", "$$"),
                RegexOptions.IgnoreCase
            );
            return result;
        }

        public static bool IsStringTrue(this string s)
        {
            // Throws on null; use ToBool for null-tolerant parsing.
            var valueInLower = s.ToLower();
            if (valueInLower == "true" || valueInLower == "1")
            {
                return true;
            }
            return false;
        }

        public static bool ToBool(this string s)
        {
            if (IsNullOrWhiteSpace(s))
            {
                return false;
            }

            // Any other text, such as "yes", also gives false, so false cannot tell an explicit
            // "false" apart from an unknown value.
            switch (s.ToLower())
            {
                case "true":
                case "1":
                    return true;
                case "false":
                case "0":
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Gives an empty string for unrecognised input, unlike ToBool. A null input throws.
        /// </summary>
        public static string ToBoolValue(this string s)
        {
            switch (s.ToLower())
            {
                case "true":
                case "1":
                    // Returns the shared static fields, which are public and writable, so a change
                    // made to them anywhere changes this result.
                    return True;
                case "false":
                case "0":
                    return False;
                default:
                    return String.Empty;
            }
        }

        public static StringBuilder AppendTwo(this StringBuilder str, string a, string b)
        {
            return str.Append(a).Append(b);
        }

        public static StringBuilder AppendThree(this StringBuilder str, string a, string b, string c)
        {
            return str.Append(a).Append(b).Append(c);
        }

        public static StringBuilder AppendFour(this StringBuilder str, string a, string b, string c, string d)
        {
            return str.Append(a).Append(b).Append(c).Append(d);
        }

        public static StringBuilder AppendFive(this StringBuilder str, string a, string b, string c, string d, string e)
        {
            return str.Append(a).Append(b).Append(c).Append(d).Append(e);
        }

        public static string AddQuotes(this string s)
        {
            if (s != null)
            {
                return @"""" + s + @"""";
            }
            return string.Empty;
        }

        public static string AddSingleQuotes(this string s)
        {
            if (s != null)
            {
                return @"'" + s + @"'";
            }
            return string.Empty;
        }

        public static string EscapeSingleQuote(this string s)
        {
            if (s != null)
            {
                return s.Replace(@"'", @"''");
            }
            return string.Empty;
        }

        public static string EscapeDoubleQuote(this string s)
        {
            if (s != null)
            {
                return s.Replace(@"""", @"""""");
            }
            return string.Empty;
        }

        /// <summary>
        /// Decode the string after being encoded by HtmlEncode. Allowing to convert it back to the original string.
        /// </summary>
        public static string HtmlDecode(this string s)
        {
            if (s != null && !s.IsNullOrWhiteSpace())
            {
                return WebUtility.HtmlDecode(s);
            }
            return s;
        }

        /// <summary>
        /// Decode JSON string, which was Html encoded, Html decode will escape double quotes(unless they were escaped before).
        /// </summary>
        public static string HtmlDecodeJson(this string s)
        {
            if (s == null || s.IsNullOrWhiteSpace())
            {
                return s;
            }
            // Turns &quot; into \" before general decoding, so quotes inside JSON string values
            // stay escaped. This step has to come first: decoding first would give bare quotes
            // that can no longer be told apart from the JSON's own delimiters.
            return s.Replace("&quot;", "\\" + "\"").HtmlDecode();
        }

        public static object HtmlDecodeIfString(this object o)
        {
            if (o is string s)
            {
                return s.HtmlDecode();
            }

            return o;
        }

        /// <summary>
        /// Parses string to escape potential JS script injections. Should be applied on user's inputs before using them in SQL queries on calling external services.
        /// </summary>
        public static string HtmlEncode(this string s)
        {
            if (!s.IsNullOrWhiteSpace())
            {
                return WebUtility.HtmlEncode(s); // encode potential values like <script>
            }
            return s;
        }

        /// <summary>
        /// Chunkify a string to a maximum size
        /// https://stackoverflow.com/questions/7169976/c-sharp-linq-split-collection-into-sub-collections-of-n-size
        /// </summary>
        public static IEnumerable<string> ChunksUpto(this string str, int maxChunkSize)
        {
            // A maxChunkSize of 0 or less never advances i, so the loop does not end. The last
            // chunk holds the remainder: "abcde" with size 2 gives "ab", "cd", "e".
            for (int i = 0; i < str.Length; i += maxChunkSize)
            {
                yield return str.Substring(i, Math.Min(maxChunkSize, str.Length - i));
            }
        }

        /// <summary>
        /// Creates a unique name from base name and list of names, use format name_1, name_2 , ...
        /// Uniquity is non case sensitive.
        /// </summary>
        public static string NewUniqueName(string baseName, List<string> existingNames)
        {
            int i = 1;
            string uniqueName = baseName;
            // Checks the base name first, then tries name_1, name_2 and so on until none match
            // ignoring case. With ["a", "A_1"], "a" gives "a_2". A null entry in existingNames is
            // skipped by CmpNoCase returning false.
            while (existingNames.Any(a => a.CmpNoCase(uniqueName)))
            {
                uniqueName = $"{baseName}_{i++}";
            }
            return uniqueName;
        }

        public static void RemoveLastChar(this StringBuilder s)
        {
            if (s.Length > 0)
            {
                // Drops the last character in place; an empty builder is left unchanged.
                s.Length--;
            }
        }

        public static string Slugyfy(this string phrase)
        {
            var str = phrase.RemoveAccent().ToLower();
            // invalid chars
            str = Regex.Replace(str, @"[^a-z0-9\s-]", "");
            // convert multiple spaces into one space
            str = Regex.Replace(str, @"\s+", " ").Trim();
            // cut and trim it
            str = str.Substring(0, str.Length <= 45 ? str.Length : 45).Trim();
            // Runs of whitespace were already collapsed to one space above, so each gap turns into
            // exactly one hyphen.
            str = Regex.Replace(str, @"\s", "-"); // hyphens
            return str;
        }

        public static string RemoveAccent(this string txt)
        {
            // Each character is encoded to a single byte with the code page named here and read
            // back as ASCII, so any byte above 127 becomes '?'. Slugyfy relies on its regex to
            // drop those '?' characters.
            byte[] bytes = Encoding.GetEncoding("Cyrillic").GetBytes(txt);
            return Encoding.ASCII.GetString(bytes);
        }

        public static string TrimEnd(this string target, HashSet<string> trimStrings)
        {
            string result = target;
            // The order of removal follows HashSet enumeration, and each string is removed only
            // once, so a suffix uncovered by a later entry is not removed again.
            foreach (string trimString in trimStrings)
            {
                result = TrimEnd(result, trimString);
            }
            return result;
        }

        public static string TrimEnd(this string target, string trimString)
        {
            if (string.IsNullOrEmpty(trimString)) return target;

            string result = target;
            // Removes every repeat at the end, not just one: "abab" with "ab" becomes "". The
            // empty-string guard above prevents an endless loop.
            while (result.EndsWith(trimString))
            {
                result = result.Substring(0, result.Length - trimString.Length);
            }

            return result;
        }

        public static string ReplaceLastOccurrence(this string Source, string Find, string Replace)
        {
            int Place = Source.LastIndexOf(Find);

            if (Place == -1)
            {
                return Source;
            }

            return Source.Remove(Place, Find.Length).Insert(Place, Replace);
        }

        /// <summary>
        /// Null, empty and whitespace-only strings all compare equal to each other and sort after
        /// any non-blank string.
        /// </summary>
        public static int StringComparerIgnoreEmptyWhitespace(string x, string y, StringComparison stringComparison = StringComparison.InvariantCulture)
        {
            bool isXNullEmptyOrWhitespace = string.IsNullOrWhiteSpace(x);
            bool isYNullEmptyOrWhitespace = string.IsNullOrWhiteSpace(y);

            if (isXNullEmptyOrWhitespace)
            { // either both null
                if (isYNullEmptyOrWhitespace) return 0; // or x is whitespace and y isn't
                return 1;
            }

            // x is not null, but y is
            if (isYNullEmptyOrWhitespace) return -1;

            // otherwise, none are null or whitespace
            return string.Compare(x, y, stringComparison);
        }

        public static string RemoveNewLine(this string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return source;
            }
            return source.Replace(Environment.NewLine, "");
        }

        public static int GetIndexOfCharBeforeIndex(this string input, char charToFind, int endIndex)
        {
            if (input.IsNullOrWhiteSpace() || endIndex < 0 || endIndex >= input.Length)
            {
                return -1; //not found
            }

            // Searching starts one before endIndex, so a match at endIndex itself is never
            // returned.
            for (int i = endIndex - 1; i >= 0; i--)
            {
                if (i < input.Length && input[i] == charToFind)
                {
                    return i;
                }
            }

            return -1; // not found
        }

        public static int GetIndexOfStringAfterIndex(this string input, string stringToFind, int startIndex)
        {
            // A startIndex of 0 is rejected, and the search starts at startIndex + 1, so a match
            // at startIndex or before it is never found.
            if (input.IsNullOrWhiteSpace() || stringToFind.IsNullOrWhiteSpace() || startIndex <= 0)
            {
                return -1; // If any input is invalid
            }
            return input.IndexOf(stringToFind, startIndex + 1, StringComparison.Ordinal); // +1 to search after the given index
        }

        public static string GetSubstringByIndices(this string input, int startIndex, int endIndex)
        {
            if (input.IsNullOrWhiteSpace())
            {
                return null;
            }
            // endIndex is inclusive: (1, 3) on "abcde" gives "bcd". Out-of-range or reversed
            // indices return null and do not throw.
            if (startIndex >= 0 && endIndex < input.Length && startIndex <= endIndex)
            {
                return input.Substring(startIndex, endIndex - startIndex + 1);
            }
            return null;
        }

        public static string AddOrUpdateQueryString(this string url, string key, string value)
        {
            try
            {
                var uriBuilder = new UriBuilder(url);
                var query = System.Web.HttpUtility.ParseQueryString(uriBuilder.Query);
                query[key] = value;
                uriBuilder.Query = query.ToString();
                var uri = uriBuilder.Uri;
                return uri.Host + uri.AbsolutePath + uri.Query;
            }
            catch (Exception ex)
            {
                // On any parse failure the error is logged and the input url is returned
                // unchanged.
                ExceptionUtils.LogExceptionError(ex, nameof(AddOrUpdateQueryString), null, true);
                return url;
            }
        }

        /// <summary>
        /// The lookbehind needs a '!' right before the address, so a bare "A1" with no sheet prefix
        /// never matches. Only uppercase column letters match.
        /// </summary>
        private const string SingleCellFullAddressRegexPattern = @"(?<=!)(\$?[A-Z]+\$?\d+)";

        /// <summary>
        /// Uses regex to find the first appearance of an absolute address of single cell in a string.
        /// Assuming the target may contain a sheet name address and ; separators. Example: "=Sheet1!$A$1".
        /// </summary>
        /// <param name="refersTo">The string to search in</param>
        /// <returns></returns>
        public static string GetSingleCellAddressWithoutSheetName(string refersTo)
        {
            if (refersTo == null)
            {
                return null;
            }
            try
            {
                Match match = Regex.Match(refersTo, SingleCellFullAddressRegexPattern);
                if (match.Success)
                {
                    // Match found
                    return match.Value.Replace("$", string.Empty);
                }
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, nameof(GetSingleCellAddressWithoutSheetName), null, true);
            }

            // No match found
            return string.Empty;
        }

        public static string GetReferrer(string url)
        {
            try
            {
                var uri = new Uri(url);
                var referrerUri = new UriBuilder
                {
                    Scheme = "https",
                    Host = uri.Host
                }.Uri.ToString();
                return referrerUri.TrimEnd('/');
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, "Error getting referrer for url = " + url, null, true);
                return string.Empty;
            }

        }

        public static string True = "true";
        public static string False = "false";
    }
}
