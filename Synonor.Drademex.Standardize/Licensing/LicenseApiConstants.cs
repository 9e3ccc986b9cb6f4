namespace Synonor.Drademex.Standardize.Licensing
{
    internal static class LicenseApiConstants
    {
        /// <summary>
        /// The value returned by any license API call that executed successfully.
        /// </summary>
        public static readonly int Ok = 0;

        /// <summary>
        /// A result code from license calls, distinct from Ok, which is zero.
        /// </summary>
        public static readonly int NotDefined = -1040;
    }
}
