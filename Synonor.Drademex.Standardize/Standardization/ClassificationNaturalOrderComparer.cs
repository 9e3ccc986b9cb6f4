namespace Synonor.Drademex.Standardize.Standardization
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Compares the naturalness of the element in comparison to the natural order templates supplied.
    /// </summary>
    /// <remarks>
    /// The comparer supports string values only, and the input string must be trimmed and uppercase.
    /// An exception will be thrown without satisfying the input condition.
    /// The string value will be compared to all the entries in the templates. It is designed to accept
    /// value one and two with longer description and it will look for the best matched template.
    /// </remarks>
    internal class ClassificationNaturalOrderComparer : IComparer<string>
    {
        /// <summary>
        /// Sorts after every known and unknown classification, so any name containing
        /// "Unclassified" always comes last.
        /// </summary>
        private const int UnclassifiedIndex = int.MaxValue;
        private static readonly string _unclassifiedName = "Unclassified".ToUpperInvariant();
        /// <summary>
        /// Order of this list is the natural order; a name is ranked by the first entry it
        /// contains, so entries that are substrings of later ones must come after them, e.g.
        /// "DependentLocality" is listed after "DoubleDependentLocality" so the longer name keeps
        /// rank 5 rather than 6.
        /// </summary>
        private static readonly IList<string> _naturalOrderList = new List<string>()
        {
            "Name".ToUpperInvariant(),
            "Position".ToUpperInvariant(),
            "Company".ToUpperInvariant(),
            "Division".ToUpperInvariant(),
            "PremiseAndStreet".ToUpperInvariant(),
            "DoubleDependentLocality".ToUpperInvariant(),
            "DependentLocality".ToUpperInvariant(),
            "Locality".ToUpperInvariant(),
            "Province".ToUpperInvariant(),
            "Postcode".ToUpperInvariant(),
            "Country".ToUpperInvariant(),
        };

        /// <summary>
        /// Compares two string naturally.
        /// </summary>
        /// <param name="x">String to compare.</param>
        /// <param name="y">String to compare with.</param>
        /// <returns>A number that indicates the each string's natural order with each order.</returns>
        public int Compare(string x, string y)
        {
            if (string.IsNullOrEmpty(x))
            {
                throw new ArgumentException("Invalid parameter to compare.", nameof(x));
            }

            if (string.IsNullOrEmpty(y))
            {
                throw new ArgumentException("Invalid parameter to compare.", nameof(y));
            }

            // Upper-casing here means callers need not pre-normalise case, and the substring
            // checks below match the upper-case template entries.
            x = x.ToUpperInvariant();
            y = y.ToUpperInvariant();

            var xindex = 0;
            // The unclassified check runs before the template search, so a name such as
            // "UNCLASSIFIEDCOMPANY" ranks as unclassified rather than as Company.
            if (x.Contains(_unclassifiedName))
            {
                xindex = UnclassifiedIndex;
            }
            else
            {
                xindex = FindIndexOfNaturalClassification(x);
                if (xindex < 0)
                {
                    // Names matching no template get rank 11, after every template entry but
                    // before unclassified names.
                    xindex = _naturalOrderList.Count;
                }
            }

            var yindex = 0;
            if (y.Contains(_unclassifiedName))
            {
                yindex = UnclassifiedIndex;
            }
            else
            {
                yindex = FindIndexOfNaturalClassification(y);
                if (yindex < 0)
                {
                    yindex = _naturalOrderList.Count;
                }
            }

            // Equal ranks return 0, so two names matching the same template entry are treated as
            // equal whatever their remaining text.
            return xindex.CompareTo(yindex);
        }

        private static int FindIndexOfNaturalClassification(string classificationName)
        {
            var naturalIndex = -1;
            var index = 0;
            foreach (var line in _naturalOrderList)
            {
                // Substring match, so longer descriptions such as "COMPANY1" still rank as
                // Company.
                if (classificationName.Contains(line))
                {
                    naturalIndex = index;
                    break;
                }

                index++;
            }

            return naturalIndex;
        }
    }
}
