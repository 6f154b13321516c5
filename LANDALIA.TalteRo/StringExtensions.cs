using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace LANDALIA.TalteRo
{
    /// <summary>
    /// Extensions for the <see cref="String"/>.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Performs a <see cref="String.Format(String, Object[])"/> 
        /// using the <see cref="CultureInfo.CurrentCulture"/>.
        /// </summary>
        /// <param name="value">The format value.</param>
        /// <param name="args">A object array of parameters.</param>
        /// <returns>A string contting the formatted value.</returns>
        public static string ApplyFormat(this string value, params object[] args)
        {
            // Formatting uses the current culture, so numbers and dates in args follow the user's
            // locale.
            return string.Format(CultureInfo.CurrentCulture, value, args);
        }

        /// <summary>
        /// Indents the specified value with the given number of spaces.
        /// <remarks>The previous value is postpend to the specified
        /// value.</remarks>
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="numberOfSpaces">The number of spaces to 
        /// indent by.</param>
        /// <returns>A string containing the previous specified value
        /// that has been indented by the specified value.</returns>
        public static string Indent(this string value, int numberOfSpaces)
        {
            // A negative numberOfSpaces makes the string constructor throw
            // ArgumentOutOfRangeException.
            return new string(' ', numberOfSpaces)+value;
        }

        /// <summary>
        /// Converts the specified string to camel case.
        /// </summary>
        /// <param name="value">The string value.</param>
        /// <returns>A camel case version of the specified string.</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        public static string ToCamelCase(this string value)
        {
            // Null and empty inputs are returned unchanged.
            if (String.IsNullOrEmpty(value))
            {
                return value;
            }

            if (value.Length == 1)
            {
                return value.ToLowerInvariant();
            }

            // Only the first character changes. For example, "FooBar" becomes "fooBar", and no
            // word splitting is done.
            return value.Substring(0, 1).ToLowerInvariant() + value.Substring(1);
        }

        /// <summary>
        /// Converts the specified string to pascal case.
        /// </summary>
        /// <param name="value">The string value.</param>
        /// <returns>A pascal case version of the specified string.</returns>
        public static string ToPascalCase(this string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return value;
            }

            if (value.Length == 1)
            {
                return value.ToUpperInvariant();
            }

            // Only the first character changes. For example, "fooBar" becomes "FooBar".
            return value.Substring(0, 1).ToUpperInvariant() + value.Substring(1);
        }

        /// <summary>
        /// Count the number of occurances of the specified substring
        /// in the full string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="substring">The substring to search for.</param>
        /// <returns>The number of occurances of the substring in the value.</returns>
        public static int CountSubstring(this string value, string substring)
        {
            int count = 0;
            // The next search starts one character after the last match, so overlapping matches
            // count. For example, "aa" in "aaa" counts 2.
            for (int index = value.IndexOf(substring, StringComparison.Ordinal);
                 index >= 0;
                 index = value.IndexOf(substring, index + 1, StringComparison.Ordinal))
            {
                // Every index IndexOf returns already leaves room for the whole substring, so this
                // check always passes.
                if (index <= value.Length - substring.Length)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Split the string up to the specified maximum length.
        /// </summary>
        /// <remarks>The <paramref name="leftover"/> string value contains white-space removed from the split.</remarks>
        /// <param name="value">The value.</param>
        /// <param name="maxLength">The maximum length.</param>
        /// <param name="leftover">An out string that contains the leftover contents.</param>
        /// <returns>
        /// A string containing max bytes of the full string (if needed).
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "2#")]
        public static string SplitAtLength(this string value, int maxLength, out string leftover)
        {
            // A string that already fits is returned whole, with an empty leftover.
            if (value.Length <= maxLength)
            {
                leftover = String.Empty;
                return value;
            }

            string partial = value.Substring(0, maxLength);
            leftover = value.Substring(maxLength, value.Length - maxLength);

            // A cut just before a space already ends on a whole word; that space is dropped. With
            // "hello world" and max 5, the result is "hello" and the leftover is "world".
            if (value[maxLength] == ' ')
            {
                leftover = leftover.Substring(1);
                return partial;
            }

            // Walks back from the cut to the last space and moves the partial word into leftover.
            // With "hello world" and max 8, the result is "hello " and the leftover is "world".
            for (int j = partial.Length - 1; j > 0; j--)
            {
                if (partial[j] == ' ')
                {
                    // The space stays at the end of the returned part.
                    break;
                }

                // If no space is found, the loop stops at index 1 and only the first character is
                // returned.
                leftover = (partial[j]) + leftover;
                partial = partial.Remove(j);
            }
            return partial;
        }
    }
}
