namespace Synonor.Drademex.Standardize.Standardization
{
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Regular expression helper.
    /// </summary>
    public static class RegexHelper
    {
        /// <summary>
        /// The cached regex.
        /// </summary>
        private static Dictionary<string, Regex> _regexObjects = new Dictionary<string, Regex>();

        /// <summary>
        /// The lock object.
        /// </summary>
        private static object _lock = new object();
        
        /// <summary>
        /// Indicates whether the specified regular expression finds a match in the specified input string.
        /// </summary>
        /// <param name="content">The content to search for a match.</param>
        /// <param name="pattern">The regular expression pattern to match.</param>
        /// <returns><c>true</c> if the regular expression finds a match; otherwise, <c>false</c>.</returns>
        public static bool IsMatch(string content, string pattern)
        {
            return GetRegex(pattern).IsMatch(content);
        }

        /// <summary>
        /// Searches the input string for all occurrences of a regular expression.
        /// </summary>
        /// <param name="content">The string to search for a match.</param>
        /// <param name="pattern">The regular expression pattern to match.</param>
        /// <returns>A collection of System.Text.RegularExpressions.Match.</returns>
        public static MatchCollection Matches(string content, string pattern)
        {
            return GetRegex(pattern).Matches(content);
        }

        /// <summary>
        /// Searches the input string for the first occurrence of the specified regular expression.
        /// </summary>
        /// <param name="content">The string to search for a match.</param>
        /// <param name="pattern">The regular expression pattern to match.</param>
        /// <returns>An object that contains information about the match.</returns>
        public static Match Match(string content, string pattern)
        {
            return GetRegex(pattern).Match(content);
        }

        /// <summary>
        /// Gets a regex object based on the specified pattern.
        /// </summary>
        /// <param name="pattern">The pattern.</param>
        /// <returns>The regex object.</returns>
        private static Regex GetRegex(string pattern)
        {
            Regex regex;
            lock (_lock)
            {
                // Read inside the lock, because another thread may be adding to the Dictionary;
                // this also keeps two threads that miss the cache from both calling Add.
                if (_regexObjects.TryGetValue(pattern, out regex))
                {
                    return regex;
                }

                // Entries are never evicted, so every distinct pattern stays compiled in memory
                // for the life of the process. An invalid pattern throws here and is not cached.
                var newRegexObject = new Regex(pattern, RegexOptions.Compiled);
                _regexObjects.Add(pattern, newRegexObject);
                return newRegexObject;
            }
        }
    }
}
