namespace Synonor.Drademex.Standardize.Standardization
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Compares the natural order of atomic components.
    /// </summary>
    internal class AtomicComponentNaturalOrderComparer : IComparer<string>
    {
        #region Private static readonly variables

        // I know it looks strange that all these are private static read only and I could've created a class for it
        // but as these are used inside this class only, making it a different class did not make sense.
        #region List of natural orders

        /// <summary>
        /// The building natural order, that is what elements follow each other.
        /// </summary>
        private static readonly IList<string> _buildingNaturalOrder = new List<string>
        {
            "PremiseAndStreet.Building.Number",
            "PremiseAndStreet.Building.Description",
            "PremiseAndStreet.Building.Type"
        };

        /// <summary>
        /// The sub building natural order, that is what elements follow each other.
        /// </summary>
        private static readonly IList<string> _subBuildingNaturalOrder = new List<string>
        {
            "PremiseAndStreet.SubBuilding.Number",
            "PremiseAndStreet.SubBuilding.Description",
            "PremiseAndStreet.SubBuilding.Type"
        };

        /// <summary>
        /// The minor street natural order, that is what elements follow each other.
        /// </summary>
        private static readonly IList<string> _minorStreetNaturalOrder = new List<string>
        {
                "PremiseAndStreet.MinorStreet.Number",
                "PremiseAndStreet.MinorStreet.Pre-Directional",
                "PremiseAndStreet.MinorStreet.Description",
                "PremiseAndStreet.MinorStreet.Type",
                "PremiseAndStreet.MinorStreet.Post-Directional"
        };

        /// <summary>
        /// The major street natural order, that is what elements follow each other.
        /// </summary>
        private static readonly IList<string> _majorStreetNaturalOrder = new List<string>
        {
            "PremiseAndStreet.MajorStreet.Number",
            "PremiseAndStreet.MajorStreet.Pre-Directional",
            "PremiseAndStreet.MajorStreet.Description",
            "PremiseAndStreet.MajorStreet.Type",
            "PremiseAndStreet.MajorStreet.Post-Directional"
        };

        /// <summary>
        /// The p o box natural order, that is what elements follow each other.
        /// </summary>
        private static readonly IList<string> _POBoxNaturalOrder = new List<string>
        {
            "PremiseAndStreet.POBox.Number",
            "PremiseAndStreet.POBox.Description"
        };

        /// <summary>
        /// The name natural order, that is what elements follow each other.
        /// </summary>
        private static readonly IList<string> _nameNaturalOrder = new List<string>
        {
              "Name.Title",
              "Name.Forenames",
              "Name.SurnamePrefix",
              "Name.Surname",
              "Name.SurnameSuffix",
              "Name.Honorifics"
        };

        #endregion

        #endregion


        /// <summary>
        /// Compares natural order between two atomic components.
        /// </summary>
        /// <param name="x">The first atomic component to compare.</param>
        /// <param name="y">The second atomic component to compare.</param>
        /// <returns>
        /// A signed integer that indicates the relative values of <paramref name="x"/> and
        /// <paramref name="y"/>, as shown in the following table.
        ///  Value Meaning Less than zero <paramref name="x"/> precedes <paramref name="y"/> in the
        /// natural order. Zero <paramref name="x"/> is in the same position as <paramref name="y"/> in the
        /// sort order. Greater than zero <paramref name="x"/> should follow <paramref name="y"/> in the natural order.
        /// </returns>
        /// <exception cref="System.ArgumentException">
        /// If <paramref name="x"/> is null OR
        /// If <paramref name="y"/> is null.
        /// </exception>
        public int Compare(string x, string y)
        {
            // Empty strings are rejected as well as nulls, even though the exception documentation
            // mentions only null.
            if (string.IsNullOrEmpty(x))
            {
                throw new ArgumentException("Invalid parameter to compare.", "x");
            }

            if (string.IsNullOrEmpty(y))
            {
                throw new ArgumentException("Invalid parameter to compare.", "y");
            }

            // Both names are upper-cased, so the order lists and the type names must be compared
            // in upper case too.
            x = x.ToUpperInvariant();
            y = y.ToUpperInvariant();

            // Components from different top-level groups, or from different PremiseAndStreet
            // sub-groups, compare as equal (0). A sort over mixed components is therefore not a
            // strict total order.
            string atomicComponentType = GetAtomicComponentType(x, y);
            if (string.IsNullOrEmpty(atomicComponentType))
            {
                return 0;
            }

            IList<string> naturalOrder = GetCorrectNaturalOrderList(atomicComponentType);

            // Some transformations splits the atomic components even more, that is the concatenation
            // of many atomic components, thus we need to see what the x and y atomic components are
            // as well as what the order of these are to re-sort them after they have been split in the casing transformer.
            int firstIndex = 0;
            // Matching is by substring, so a name that concatenates several parts takes the
            // position of the first list entry it contains.
            firstIndex = FindIndexOfNaturalClassification(x, naturalOrder);
            if (firstIndex < 0)
            {
                // Names not found in the list sort after every known element. Two unknown names
                // tie with each other.
                firstIndex = naturalOrder.Count;
            }

            int secondIndex = 0;
            secondIndex = FindIndexOfNaturalClassification(y, naturalOrder);
            if (secondIndex < 0)
            {
                secondIndex = naturalOrder.Count;
            }

            return firstIndex.CompareTo(secondIndex);
        }

        /// <summary>
        /// Finds the index of natural classification.
        /// </summary>
        /// <param name="atomicComponentName">Name of the atomic component.</param>
        /// <param name="naturalOrderList">The natural order list.</param>
        /// <returns>The index of the natural order list where the element <paramref name="atomicComponentName"/> pertains to. Returns -1 if not found.</returns>
        private static int FindIndexOfNaturalClassification(string atomicComponentName, IList<string> naturalOrderList)
        {
            int index = -1;
            int count = 0;
            foreach (string element in naturalOrderList)
            {
                // Because this is a Contains test, list order matters when one entry is a
                // substring of a later one. For example "PREMISEANDSTREET.SUBBUILDING.NUMBER"
                // contains no BUILDING entry, but it is matched against the SubBuilding list only
                // because of the group chosen earlier.
                if (atomicComponentName.Contains(element))
                {
                    index = count;
                    break;
                }

                count++;
            }

            return index;
        }

        /// <summary>
        /// Gets the list of elements that represent the natural order of the <paramref name="atomicComponenType"/> that is passed in.
        /// </summary>
        /// <param name="atomicComponenType">Type of the component.</param>
        /// <returns>The list of elements that represent the natural order of the <paramref name="atomicComponenType"/> that is passed in.</returns>
        private static IList<string> GetCorrectNaturalOrderList(string atomicComponenType)
        {
            // SubBuilding is checked before Building. The Equals calls are exact, though, so this
            // order does not affect the result.
            if (atomicComponenType.Equals("SubBuilding".ToUpperInvariant()))
            {
                // A new upper-cased copy is built on every comparison, so the static lists
                // themselves are never modified.
                return _subBuildingNaturalOrder.Select(e => e.ToUpperInvariant()).ToList();
            }

            if (atomicComponenType.Equals("Building".ToUpperInvariant()))
            {
                return _buildingNaturalOrder.Select(e => e.ToUpperInvariant()).ToList();
            }

            if (atomicComponenType.Equals("MinorStreet".ToUpperInvariant()))
            {
                return _minorStreetNaturalOrder.Select(e => e.ToUpperInvariant()).ToList();
            }

            if (atomicComponenType.Equals("MajorStreet".ToUpperInvariant()))
            {
                return _majorStreetNaturalOrder.Select(e => e.ToUpperInvariant()).ToList();
            }

            if (atomicComponenType.Equals("POBox".ToUpperInvariant()))
            {
                return _POBoxNaturalOrder.Select(e => e.ToUpperInvariant()).ToList();
            }

            if (atomicComponenType.Equals("Name".ToUpperInvariant()))
            {
                return _nameNaturalOrder.Select(e => e.ToUpperInvariant()).ToList();
            }

            // For an unrecognised type the list is empty, so both indexes become 0 and the
            // comparison returns equal.
            return new List<string>();
        }

        /// <summary>
        /// Gets the type of the atomic component, which is basically the atomic component stripped of everything since the last '.'.
        /// </summary>
        /// <param name="firstAtomicComponent">The first atomic component.</param>
        /// <param name="secondAtomicComponent">The second atomic component.</param>
        /// <returns>The type of the atomic component, which is basically the atomic component stripped of everything since the last '.'.</returns>
        private static string GetAtomicComponentType(string firstAtomicComponent, string secondAtomicComponent)
        {
            string[] firstComponentSplit = firstAtomicComponent.Split('.');
            string[] secondComponentSplit = secondAtomicComponent.Split('.');

            // Split always returns at least one element, so index 0 is always valid.
            string firstComponent = firstComponentSplit[0];
            string secondComponent = secondComponentSplit[0];

            if (!firstComponent.Equals(secondComponent))
            {
                return string.Empty;
            }

            if (firstComponent.Equals("PremiseAndStreet".ToUpperInvariant()))
            {
                // Index 1 assumes both names contain a dot after "PREMISEANDSTREET". A bare
                // "PREMISEANDSTREET" throws IndexOutOfRangeException here.
                string firstComponentSubstring = firstComponentSplit[1];
                string secondComponentSubstring = secondComponentSplit[1];
                if (firstComponentSubstring.Equals(secondComponentSubstring))
                {
                    return firstComponentSubstring;
                }
            }

            // When the PremiseAndStreet sub-groups differ, the top group name is returned. It
            // matches no order list, so the two components compare as equal.
            return firstComponent;
        }
    }
}
