using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// String-related utilities
/// </summary>
namespace Com.SellaTo.Utils
{
    /// <summary>
    /// String-related utilities
    /// </summary>
    class StringUtils
    {
        /// <summary>
        /// No need to instantiate
        /// </summary>
        private StringUtils() { }

        private static Random s_Random = new Random();

        /// <summary>
        /// Converts an IList to a string
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string ListToString(IList list)
        {
            // A null list prints as the word null, not as empty brackets.
            if (list == null)
            {
                return "null";
            }

            StringBuilder sb = new StringBuilder();
            sb.Append('[');

            for (int i = 0; i < list.Count; i++)
            {
                if (i != 0)
                {
                    sb.Append(", ");
                }
                sb.Append(list[i] == null ? "null" : list[i].ToString());
            }

            sb.Append(']');

            return sb.ToString();
        }

        /// <summary>
        /// Converts an IDictionary to a string
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static string IDictionaryToString(IDictionary d)
        {
            if (d == null)
            {
                return "null";
            }

            StringBuilder sb = new StringBuilder();
            sb.Append('[');

            int i = 0;
            foreach (DictionaryEntry de in d)
            {
                if (i != 0)
                {
                    sb.Append(", ");
                }
                i++;
                // Keys are printed in the dictionary's own enumeration order.
                sb.Append(string.Format("{0}={1}", de.Key.ToString(), de.Value == null ? "null" : de.Value.ToString()));
            }

            sb.Append(']');

            return sb.ToString();
        }

        /// <summary>
        /// Returns a random alphanumeric string
        /// </summary>
        /// <param name="length">The length of the string to generate</param>
        /// <returns></returns>
        public static string RandomAlphaNumericString(int length)
        {
            return RandomString("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789abcdefghijklmnopqrstuvwxyz", length);
        }

        /// <summary>
        /// Generates a random string of length using the charlist which can include
        /// a-z, A-Z, 0-9 and special characters.
        /// </summary>
        /// <param name="charlist">A-Z, a-z, 0-9 and special characters</param>
        /// <param name="length">length of the random string</param>
        public static string RandomString(string charlist, int length)
        {
            StringBuilder sb = new StringBuilder(length);
            // One Random for all calls: a new one per call is seeded from the clock, so calls made
            // in quick succession would return the same string.
            lock (s_Random)
            {
                for (int i = 0; i < length; i++)
                {
                    // Next(n) returns 0 to n-1, so every index is in range; an empty charlist throws.
                    sb.Append(charlist[s_Random.Next(charlist.Length)].ToString());
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Repeats a string
        /// </summary>
        /// <param name="repeat">the string to repeat</param>
        /// <param name="count">the number of repitions</param>
        public static string RepeatString(string repeat, int count)
        {
            StringBuilder sb = new StringBuilder();

            // A zero or negative count returns an empty string.
            for (int i = 0; i < count; i++)
            {
                sb.Append(repeat);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Tests whether the given regular expression string is valid
        /// </summary>
        /// <param name="regex"></param>
        /// <returns></returns>
        public static bool IsValidRegex(string regex)
        {
            try
            {
                // The constructor throws on a bad pattern; a null pattern is caught too and
                // reported as invalid.
                new Regex(regex);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tests whether the given string only contains the given set of 
        /// valid characters.
        /// </summary>
        /// <param name="validChars"></param>
        /// <param name="test"></param>
        /// <returns></returns>
        public static bool MatchesFilter(string validChars, string test)
        {
            // validChars is placed inside a character class unescaped, so ']', '\\', '^' or '-' in
            // it change the pattern. Because of '*', an empty test string always matches.
            string regex = string.Format("^[{0}]*$", validChars);
            Match m = Regex.Match(test, regex);
            return m.Success;
        }

        /// <summary>
        /// Removes any characters from the given test string that do not match the matchChars
        /// given.
        /// </summary>
        /// <param name="matchChars"></param>
        /// <param name="test"></param>
        /// <returns></returns>
        public static string RemoveNonMatchingCharacters(string matchChars, string test)
        {
            string regex = string.Format("[{0}]", matchChars);
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < test.Length; i++)
            {
                // Each character is matched on its own against the class, so the pattern is
                // rebuilt on every iteration.
                Match m = Regex.Match(test[i].ToString(), regex);
                if (m.Success)
                {
                    sb.Append(test[i]);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Tests whether the given regular expression exactly matches the test string
        /// </summary>
        /// <param name="regex"></param>
        /// <param name="test"></param>
        /// <returns></returns>
        public static bool MatchesExactly(string regex, string test)
        {
            if (test == null) return false;
            Match m = Regex.Match(test, regex);
            // Success alone would accept a match anywhere in the text; the length check requires
            // the match to cover the whole string, for example "12" in "12a" fails because 2 != 3.
            return (m.Value.Length == test.Length && m.Success);
        }

        /// <summary>
        /// Whether the test string contains the regular expression.
        /// </summary>
        /// <param name="regex"></param>
        /// <param name="test"></param>
        /// <returns></returns>
        public static bool Contains(string regex, string test)
        {
            Match m = Regex.Match(test, regex);
            return m.Success;
        }

        /// <summary>
        /// Returns the first match of a regular expression.  If the regular expression does not contain
        /// any parenthesized subgroups, then the first match is returned.  Otherwise, the first matched substring
        /// for the first subgroup is returned.
        /// 
        /// null is returned if there are no matches.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="regex"></param>
        /// <returns></returns>
        public static string GetFirstMatch(string input, string regex)
        {
            return GetFirstMatch(input, regex, RegexOptions.None);
        }

        /// <summary>
        /// Returns the first match of a regular expression.  If the regular expression does not contain
        /// any parenthesized subgroups, then the first match is returned.  Otherwise, the first matched substring
        /// for the first subgroup is returned.
        /// 
        /// null is returned if there are no matches.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="regex"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static string GetFirstMatch(string input, string regex, RegexOptions options)
        {
            Match m = Regex.Match(input, regex, options);
            if (m.Success)
            {
                // Group 1 takes priority when the pattern has a capture group that took part in
                // the match; otherwise the whole match is returned.
                if (m.Groups.Count >= 2 && m.Groups[1].Success)
                {
                    return m.Groups[1].Value;
                }
                if (m.Groups[0].Success)
                {
                    return m.Groups[0].Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Determines if a string is not null, empty and not whitespace
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static bool NotNullOrEmptyOrBlank(string s)
        {
            // Whitespace-only strings count as blank because they trim to length zero.
            return (s != null && s.Trim().Length != 0);
        }

        /// <summary>
        /// Removes characters from text string that are not in the filterChars string
        /// </summary>
        /// <param name="filterChars"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string FilterCharacters(string filterChars, string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (filterChars.IndexOf(text[i]) == -1)
                {
                    text = text.Remove(i, 1);
                    // Stepping back keeps i on the character that slid into the removed slot, so
                    // runs of filtered characters are all removed.
                    i--;
                }
            }
            return text;
        }

        /// <summary>
        /// Counts all the instances of countChars that exist in test
        /// </summary>
        /// <param name="countChars">Valid regular expression string containing the characters to count</param>
        /// <param name="test">String to count in</param>
        /// <returns></returns>
        public static int CountCharacters(string countChars, string test)
        {
            if (String.IsNullOrEmpty(test))
            {
                return 0;
            }
            // Each match of a single-character class is one character, so the match count equals
            // the character count.
            string regex = string.Format("[{0}]", countChars);
            return Regex.Matches(test, regex).Count;
        }

        /// <summary>
        /// Extract the version of an assembly (without revision information)
        /// </summary>
        /// <param name="a">The assembly</param>
        /// <returns></returns>
        public static string GetDllVersion(Assembly a)
        {
            string match = "Version=";
            int idxStart = a.FullName.IndexOf(match) + match.Length;
            int idxEnd = a.FullName.IndexOf(",", idxStart);
            string ver = a.FullName.Substring(idxStart, idxEnd - idxStart);

            // Remove revision info
            int idxPeriod = ver.LastIndexOf(".");
            return ver.Substring(0, idxPeriod);
        }

        /// <summary>
        /// Checks is a string is not null and has length greater than 0
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool NotNullOrEmpty(string val)
        {
            return (val != null && val.Length > 0);
        }

        /// <summary>
        /// Returns which occurrence of searchText (0-based) starts exactly at searchIndex, or -1 if
        /// no occurrence starts there.
        /// </summary>
        public static int GetOccurrenceIndex(string wholeText, string searchText, int searchIndex)
        {
            int[] occurrences = OccurrencesOf(wholeText, searchText);
            for (int i = 0; i < occurrences.Length; i++)
            {
                if (occurrences[i] == searchIndex)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Finds a list of the indices of the starting locations of the searched string within
        /// the whole string
        /// </summary>
        /// <param name="wholeText"></param>
        /// <param name="searchText"></param>
        /// <returns></returns>
        public static int[] OccurrencesOf(string wholeText, string searchText)
        {
            int i = 0;
            List<int> list = new List<int>();
            while ((i = wholeText.IndexOf(searchText, i)) != -1)
            {
                list.Add(i);
                // Skips past the whole match, so occurrences never overlap: "aa" in "aaaa" gives 0
                // and 2, not 0, 1 and 2. An empty searchText moves on one character.
                i += Math.Max(searchText.Length, 1);
                // Stops once the search position reaches the end of the text, before IndexOf is
                // called there again.
                if (i >= wholeText.Length) break;
            }
            return list.ToArray();
        }

        /// <summary>
        /// Converts a string into a shortened string without removing whitespace and newlines
        /// </summary>
        /// <param name="str">The string to modify</param>
        /// <param name="length">The maximum length</param>
        /// <returns>The shortened string</returns>
        public static string Abbv(string str, int length)
        {
            if (str == null) return "";
            // Short strings are returned unchanged, with their newlines and tabs still in place.
            if (str.Length <= length) return str;

            // Replace newlines with spaces...
            str = str.Replace("\r", "").Replace("\n", " ").Replace("\t", " ");

            if(str.Length > length)
            {
                // Needs length >= 3; with length 10 the result keeps 7 characters and adds "...".
                // A length below 3 throws.
                str = str.Substring(0, length - 3) + "...";
            }

            return str;
        }
        /// <summary>
        /// Removes duplicate characters and newline and whitespace                       
        /// 
        /// Example: "abc acc  adc" --> "abcd"
        /// </summary>
        /// <param name="str">String to modify</param>
        /// <returns></returns>
        public static string RemoveDuplicatesAndTrimWhitespace(string str)
        {
            if (str == null) return null;
            str = str.Trim();

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];

                bool validChar = (c != ' ' && c != '\t' && c != '\r' && c != '\n');
                // Only the first position of each character is kept, since IndexOf finds its
                // earliest occurrence.
                if(validChar && str.IndexOf(c) == i)
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the starting index of the next character in the given
        /// string that is not in nonMatchChars.  -1 is returned if there
        /// is no such character found.
        /// 
        /// Note: This function does not unescape any characters.
        /// </summary>
        /// <param name="s1">The staring string</param>
        /// <param name="startIdx">The index in the string to start from</param>
        /// <param name="nonMatchChars">A string of characters that do not count</param>
        /// <returns></returns>
        public static int IndexOfNextNonMatching(string s1, int startIdx, string nonMatchChars)
        {
            if (s1 == null) throw new ArgumentNullException("s1");
            if (startIdx < 0 || startIdx >= s1.Length) throw new ArgumentOutOfRangeException("startIdx");
            // An empty nonMatchChars is rejected as well as null, with the same exception type.
            if (String.IsNullOrEmpty(nonMatchChars)) throw new ArgumentNullException("nonMatchChars");

            for (int i = startIdx; i < s1.Length; i++)
            {
                if (nonMatchChars.IndexOf(s1[i]) == -1)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Validates the given string given a number of validation criteria and
        /// returns a list of errors for the given string.
        /// </summary>
        /// <param name="fieldText"></param>
        /// <param name="validations"></param>
        /// <returns></returns>
        public static STRING_VALIDATION[] ValidateString(string fieldText, params STRING_VALIDATION[] validations)
        {
            IList errors = new ArrayList();

            if (fieldText == null)
            {
                // null is validated as an empty string, so it fails NOT_EMPTY and passes the
                // numeric checks.
                fieldText = "";
            }

            foreach (STRING_VALIDATION val in validations)
            {
                switch(val)
                {
                    case STRING_VALIDATION.NOT_EMPTY:
                        if(fieldText.Length == 0)
                        {
                            errors.Add(STRING_VALIDATION.NOT_EMPTY);
                        }
                        break;

                    case STRING_VALIDATION.NO_SPACES:
                        if (fieldText.IndexOf(" ") != -1)
                        {
                            errors.Add(STRING_VALIDATION.NO_SPACES);
                        }
                        break;

                    case STRING_VALIDATION.ALPHANUMERIC:
                        // Underscore and space count as allowed here, so this accepts more than
                        // letters and digits.
                        if (!StringUtils.MatchesFilter("A-Za-z0-9_ ", fieldText))
                        {
                            errors.Add(STRING_VALIDATION.ALPHANUMERIC);
                        }
                        break;

                    case STRING_VALIDATION.BEGIN_ALPHA:
                        // An empty string passes this check; NOT_EMPTY is the rule that catches
                        // it.
                        if (fieldText.Length > 0 && !StringUtils.MatchesFilter("A-Za-z", fieldText.Substring(0, 1)))
                        {
                            errors.Add(STRING_VALIDATION.BEGIN_ALPHA);
                        }
                        break;

                    case STRING_VALIDATION.POSITIVE_INTEGER:
                        // An empty string passes (NOT_EMPTY catches it), and "0" passes too; NOT_ZERO
                        // handles the zero case.
                        if (!StringUtils.MatchesExactly(@"^(\+?[0-9]+)?$", fieldText))
                        {
                            errors.Add(STRING_VALIDATION.POSITIVE_INTEGER);
                        }
                        break;

                    case STRING_VALIDATION.INTEGER:
                        if (!StringUtils.MatchesExactly(@"^([\+-]?[0-9]+)?$", fieldText))
                        {
                            errors.Add(STRING_VALIDATION.INTEGER);
                        }
                        break;

                    case STRING_VALIDATION.DECIMAL:
                        // Any number of periods is accepted, for example "1.2.3".
                        if (!StringUtils.MatchesExactly(@"^([\+-]?[0-9\.]+)?$", fieldText))
                        {
                            errors.Add(STRING_VALIDATION.DECIMAL);
                        }
                        break;

                    case STRING_VALIDATION.NOT_ZERO:
                        // Only the exact text "0" is caught; "00" or "+0" pass.
                        if (fieldText == "0")
                        {
                            errors.Add(STRING_VALIDATION.NOT_ZERO);
                        }
                        break;
                }
            }

            // Errors come back in the order the validations were given; an empty array means the
            // string passed them all.
            STRING_VALIDATION[] ar = new STRING_VALIDATION[errors.Count];
            for (int i = 0; i < ar.Length; i++)
            {
                ar[i] = (STRING_VALIDATION)errors[i];
            }

            return ar;
        }

        public enum STRING_VALIDATION
        {
            NOT_EMPTY, NO_SPACES, ALPHANUMERIC, BEGIN_ALPHA, POSITIVE_INTEGER, INTEGER, DECIMAL, NOT_ZERO
        }

        /// <summary>
        /// Collapses each run of characterToRemove to a single copy, for example with ',' the text
        /// "a,,,b" becomes "a,b". A trailing run keeps one copy.
        /// </summary>
        public static string RemoveAdjacentDuplicateCharacters(string text, char characterToRemove)
        {
            char[] t = text.ToCharArray();
            StringBuilder sb = new StringBuilder();

            int i = 0;
            while (i < t.Length)
            {
                sb.Append(t[i].ToString());
                if (t[i].CompareTo(characterToRemove) != 0)
                {
                    i++;
                    continue;
                }
                else
                {
                    // Scan for the next non-delimiter character...
                    int nextNonDelim = -1;
                    for (int j = i + 1; j < t.Length; j++)
                    {
                        if (t[j].CompareTo(characterToRemove) != 0)
                        {
                            nextNonDelim = j;
                            break;
                        }
                    }

                    if (nextNonDelim == -1)
                    {
                        // Not found...
                        break;
                    }

                    // Found...
                    sb.Append(t[nextNonDelim].ToString());
                    // The character after the run has already been appended, so scanning resumes
                    // just past it.
                    i = nextNonDelim + 1;
                }
            }

            return sb.ToString();
        }

        public static string RemoveCharacter(string text, char characterToRemove)
        {
            char[] t = text.ToCharArray();
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < t.Length; i++)
            {
                if (t[i].CompareTo(characterToRemove) != 0)
                {
                    sb.Append(t[i].ToString());
                }
            }

            return sb.ToString();
        }

        public static string RemoveCharacters(string text, char[] charactersToRemove)
        {
            char[] t = text.ToCharArray();
            StringBuilder sb = new StringBuilder();

            bool valid = true;
            for (int i = 0; i < t.Length; i++)
            {
                valid = true;

                for (int j = 0; j < charactersToRemove.Length; j++)
                {
                    if (t[i].CompareTo(charactersToRemove[j]) == 0)
                    {
                        valid = false;
                        break;
                    }
                }

                if (valid)
                {
                    sb.Append(t[i].ToString());
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Compares two strings and returns the character length difference the testString
        /// is from the referenceString, the index that
        /// </summary>
        /// <param name="referenceString"></param>
        /// <param name="testString"></param>
        /// <param name="returnCodes">
        /// The return codes is a 2 element array that holds:
        /// 
        /// Index 0: character length difference of the two strings (testString - referenceString)
        /// Index 1: the index in testString that matches the same character in referenceString before
        /// they go out of sync (-1 if there were no matches)
        /// </param>
        /// <returns></returns>
        public static bool CompareStrings(string referenceString, string testString, ref int[] returnCodes)
        {
            if (returnCodes.Length != 2)
            {
                throw new ArgumentException("Incorrect array length", "returnCodes");
            }

            bool match = true;

            int charLengthDiff = 0;
            int idxBeforeMismatch = -1;

            char[] rc = referenceString.ToCharArray();
            char[] tc = testString.ToCharArray();

            int n = 0;
            // Only the shared prefix length is compared, so indexing stays inside both arrays.
            if (referenceString.Length < testString.Length)
            {
                n = referenceString.Length;
            }
            else
            {
                n = testString.Length;
            }

            for (int i = 0; i < n; i++)
            {
                if (rc[i].Equals(tc[i]))
                {
                    // Ends as the last index of the common prefix, or -1 when the first characters
                    // already differ.
                    idxBeforeMismatch = i;
                }
                else
                {
                    match = false;
                    break;
                }
            }

            // Differing lengths always mean no match, even when one string is a prefix of the
            // other, for example "ab" against "abc" gives [1, 1] and false.
            charLengthDiff = (testString.Length - referenceString.Length);
            if (charLengthDiff != 0)
            {
                match = false;
            }

            returnCodes[0] = charLengthDiff;
            returnCodes[1] = idxBeforeMismatch;

            return match;
        }

        /// <summary>
        /// See http://www.w3.org/TR/REC-xml/#charsets
        /// </summary>
        /// <param name="source"></param>
        public static void RemoveInvalidXmlChars(ref string source)
        {
            // Strips the control characters that XML does not allow: all below 0x20 but tab, line
            // feed and carriage return.
            int[] asciiVals = new int[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x0B, 0x0C, 0x0E, 0x0F,
                0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18, 0x19, 0x1A, 0x1B, 0x1C, 0x1D, 0x1E, 0x1F };
            foreach (int asciiVal in asciiVals)
            {
                string invalidXmlChar = new string((char)asciiVal, 1);
                source = source.Replace(invalidXmlChar, "");
            }
        }

        /// <summary>
        /// Removes invalid DirectoryName chars from strings
        /// </summary>
        /// <param name="source"></param>
        public static void RemoveInvalidDirectoryNameChars(ref string source)
        {
            source = source.Replace(" ", "");
            source = source.Replace("/", "");
            source = source.Replace("\\", "");
            source = source.Replace(":", "");
            source = source.Replace("*", "");
            source = source.Replace("?", "");
            source = source.Replace("\"", "");
            source = source.Replace("<", "");
            source = source.Replace(">", "");
            source = source.Replace("|", "");
        }

        /// <summary>
        /// Truncates the string to the given length.
        /// </summary>
        /// <param name="s">The string to truncate</param>
        /// <param name="len">Length to truncate to</param>
        /// <returns></returns>
        public static string GetShortString(string s, int len)
        {
            if (s == null) return null;
            if (s.Length <= len) return s;
            // Needs len >= 3; len 8 keeps 5 characters and adds "...".
            return s.Substring(0, len - 3) + "...";
        }

        /// <summary>
        /// Word wraps a string with new lines separating the words.  
        /// Existing line breaks are ignored and new lines are inserted in the 
        /// middle of existing words so needs to be done before having a chance to 
        /// unescape the string.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static string WordWrap(string s, int len)
        {
            // Expects len >= 2; a len of 0 or 1 makes offset limit zero and inserts a newline at
            // every position.
            int index = len;

            while (index < s.Length)
            {
                int offset = 0;
                while (s[index - offset] != ' ' && offset < len / 2) offset++;

                if (offset >= len / 2)
                {
                    // No space near enough, so the word is split with an inserted newline.
                    s = s.Insert(index, "\n");
                    offset = 0;
                }
                else
                {
                    // The space is replaced by the newline, so the length of s does not change.
                    s = s.Remove(index - offset, 1);
                    s = s.Insert(index - offset, "\n");
                }

                // The next break is measured from the new line start, len characters further on.
                index = index - offset + len + 1;
            }

            return s;
        }
    }
}
