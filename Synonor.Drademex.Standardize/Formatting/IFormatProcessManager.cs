namespace Synonor.Drademex.Standardize.Formatting
{
    /// <summary>
    /// Interface of FormatProcessManager
    /// </summary>
    abstract class IFormatProcessManager
    {
        #region Methods

        /// <summary>
        /// Processing the formatting.
        /// </summary>
        /// <param name="transaction">Current <see cref="FormatTransaction"/></param>
        /// <param name="formatInput">Origin input <see cref="IFormatInput"/></param>
        /// <returns>A <see cref="IFormatResult"/> contains trimmed, formatted lines and outputs.</returns>
        public abstract IFormatResult ProcessFormatting(FormatTransaction transaction, IFormatInput formatInput);
        #endregion
    }
}
