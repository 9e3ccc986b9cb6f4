namespace Synonor.Drademex.Standardize.Formatting
{
    /// <summary>
    /// Defines a set of commonly used strings that are used within the formatting layout configuration file.
    /// </summary>
    internal static class FormatConstant
    {
        #region Properties

        /// <summary>
        /// Maximum amount of lines that are available to be used by a layout.
        /// </summary>
        internal const int MaxLayoutLines = 15;

        /// <summary>
        /// Maximum length of characters that a line can contain. Mainly used in relation to preventing PO box names from overflowing a line.
        /// </summary>
        internal const int MaxLayoutLineLength = 150;

        /// <summary>
        /// Gets the name of the meta data layout that applies to "GLOBAL" elements.
        /// </summary>
        public const string Global = "@GLOBAL@";

        /// <summary>
        /// Gets the name of the meta data layout that applies to all countries.
        /// </summary>
        public const string AllCountries = "@ALL@";

        #endregion

    }
}
