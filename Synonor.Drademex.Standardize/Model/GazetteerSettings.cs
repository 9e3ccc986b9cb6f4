using Synonor.Drademex.Standardize.Localization;
using Synonor.Drademex.Standardize.Model.Validator;
using Synonor.Drademex.Standardize.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// The settings of general gazetteer score calculation.
    /// </summary>
    [Serializable]
    public class GazetteerSettings : ConfigurationModelBase
    {
        public const int PostcodeSupportDoubleDependentLocalityParent = 80;
        public const int PostcodeNotSupportDoubleDependentLocalityParent = -5;
        public const int PostcodeSupportDependentLocality = 80;
        public const int PostcodeNotSupportDependentLocality = -5;
        public const int PostcodeSupportLocality = 50;
        public const int PostcodeNotSupportLocality = -15;
        public const int PostcodeSupportProvince = 20;
        public const int PostcodeNotSupportProvince = -20;
        /// <summary>
        /// This is the default for BestFitThreshold. Its 0 to 9999 range is checked only by
        /// attribute validation, not by the setter.
        /// </summary>
        public const int GazetteerBestFitThreshold = 40;
        /// <summary>
        /// This is the default score for every alias and abbreviation match, at all four levels. A
        /// small negative value means a match counts slightly against a candidate until a score is
        /// configured.
        /// </summary>
        public const int NonRealValueMatch = -2;

        private Dictionary<GazetteerType, int> _supportingPostcodeBonus;
        private Dictionary<GazetteerType, int> _notSupportingPostcodePenalty;
        private Dictionary<GazetteerType, int> _aliasMatch;
        private Dictionary<GazetteerType, int> _abbreviatedMatch;

        private string _postcodeMask;
        private int _bestFitThreshold;

        public GazetteerSettings()
        {
            this._supportingPostcodeBonus = new Dictionary<GazetteerType, int>();
            // The constant name does not match the key at this line and the next one. Both pairs
            // hold equal values, 80 and -5, so the scores are the same either way.
            this._supportingPostcodeBonus.Add(GazetteerType.DependentLocality, PostcodeSupportDoubleDependentLocalityParent);
            this._supportingPostcodeBonus.Add(GazetteerType.DoubleDependentLocality, PostcodeSupportDependentLocality);
            this._supportingPostcodeBonus.Add(GazetteerType.Locality, PostcodeSupportLocality);
            this._supportingPostcodeBonus.Add(GazetteerType.Province, PostcodeSupportProvince);
            this._notSupportingPostcodePenalty = new Dictionary<GazetteerType, int>();
            this._notSupportingPostcodePenalty.Add(GazetteerType.DependentLocality, PostcodeNotSupportDoubleDependentLocalityParent);
            this._notSupportingPostcodePenalty.Add(GazetteerType.DoubleDependentLocality, PostcodeNotSupportDependentLocality);
            this._notSupportingPostcodePenalty.Add(GazetteerType.Locality, PostcodeNotSupportLocality);
            this._notSupportingPostcodePenalty.Add(GazetteerType.Province, PostcodeNotSupportProvince);
            // Alias and abbreviation scores are built as separate dictionaries. Setting one does
            // not change the other.
            this._aliasMatch = InitializeMatchScoring();
            this._abbreviatedMatch = InitializeMatchScoring();
            this._bestFitThreshold = GazetteerBestFitThreshold;
        }

        /// <summary>
        /// Gets or sets the postcode mask(regular express string).
        /// </summary>
        public string PostcodeMask
        {
            get
            {
                return _postcodeMask;
            }
            set
            {
                _postcodeMask = value;
            }
        }

        /// <summary>
        /// Gets or sets the best fit threshold that can be used instread of the hard change FormattingComponentScoreMinimum.
        /// </summary>
        [Range(0, 9999)]
        [Required]
        [DisplayNameLocalized(typeof(Resources), "GazetteerThresholdDisplayText")]
        public int BestFitThreshold
        {
            get
            {
                return _bestFitThreshold;
            }
            set
            {
                _bestFitThreshold = value;
            }
        }

        /// <summary>
        /// Gets the score for a postcode supports a gazetteer result.
        /// </summary>
        /// <param name="gazetteerType">The gazetteer type to get score rule.</param>
        /// <returns>The score of postcode supports a gazetteer result.</returns>
        public int GetSupportingPostcodeBonus(GazetteerType gazetteerType)
        {
            // Only the four GazetteerType keys added in the constructor exist. Any other type
            // throws KeyNotFoundException.
            return this._supportingPostcodeBonus[gazetteerType];
        }

        /// <summary>
        /// Gets the score for a postcode don't supports a gazetteer result.
        /// </summary>
        /// <param name="gazetteerType">The gazetteer type to get score rule.</param>
        /// <returns>The score of postcode don't supports a gazetteer result.</returns>
        public int GetNotSupportingPostcodePenalty(GazetteerType gazetteerType)
        {
            return this._notSupportingPostcodePenalty[gazetteerType];
        }

        /// <summary>
        /// Gets the score for match a gazetteer alias.
        /// </summary>
        /// <param name="gazetteerType">The gazetteer type to get score rule.</param>
        /// <returns>The score of match a gazetteer alias</returns>
        public int GetAliasMatchScoring(GazetteerType gazetteerType)
        {
            // These fields are set in the constructor. The null check covers instances that are
            // created without running the constructor.
            if (_aliasMatch == null)
            {
                return NonRealValueMatch;
            }

            return this._aliasMatch[gazetteerType];
        }

        /// <summary>
        /// Gets the score for match a gazetteer StandardAbbreviation.
        /// </summary>
        /// <param name="gazetteerType">The gazetteer type to get score rule.</param>
        /// <returns>The score of match a gazetteer StandardAbbreviation</returns>
        public int GetAbbreviatedMatchScoring(GazetteerType gazetteerType)
        {
            if (_abbreviatedMatch == null)
            {
                return NonRealValueMatch;
            }

            return this._abbreviatedMatch[gazetteerType];
        }

        /// <summary>
        /// Sets the score for a postcode supports a gazetteer result.
        /// </summary>
        /// <param name="gazetteerType">The gazetteer type to get score rule.</param>
        public void SetSupportingPostcodeBonus(GazetteerType gazetteerType, int bonus)
        {
            // The indexer adds a new key or replaces an existing one, so any GazetteerType can be
            // set here. Afterwards the getter returns it too.
            this._supportingPostcodeBonus[gazetteerType] = bonus;
        }

        /// <summary>
        /// Sets the score for a postcode don't supports a gazetteer result.
        /// </summary>
        /// <param name="gazetteerType">The gazetteer type to get score rule.</param>
        public void SetNotSupportingPostcodePenalty(GazetteerType gazetteerType, int penalty)
        {
            this._notSupportingPostcodePenalty[gazetteerType] = penalty;
        }

        /// <summary>
        /// Sets the score for a match gazetteer alias.
        /// </summary>
        /// <param name="gazetteerType">The gazetteer type to get score rule.</param>
        public void SetAliasMatchScore(GazetteerType gazetteerType, int score)
        {
            this._aliasMatch[gazetteerType] = score;
        }

        /// <summary>
        /// Sets the score for a match gazetteer StandardAbbreviation.
        /// </summary>
        /// <param name="gazetteerType">The gazetteer type to get score rule.</param>
        public void SetAbbreviatedMatchScore(GazetteerType gazetteerType, int score)
        {
            this._abbreviatedMatch[gazetteerType] = score;
        }

        /// <summary>
        /// Check actual postcode in supporting postcodes by masked postcode mask.
        /// </summary>
        /// <param name="actualPostcode">Actual postcode</param>
        /// <param name="supportingPostcodes">Supporting postcodes</param>
        public bool CheckPostcodeSupports(string actualPostcode, IEnumerable<string> supportingPostcodes)
        {
            var result = false;
            // An empty or whitespace postcode never supports a candidate. It is not treated as a
            // neutral value.
            if (string.IsNullOrWhiteSpace(actualPostcode))
            {
                return result;
            }

            var maskedActualPostcode = actualPostcode;
            // With a mask set, only the first regex match is compared. For example, the mask
            // "^\d{3}" turns "12345" into "123". If nothing matches, the result is empty, and the
            // postcode then supports nothing.
            if (!string.IsNullOrWhiteSpace(this._postcodeMask))
            {
                var postcodeMatch = Regex.Match(maskedActualPostcode, this._postcodeMask);
                maskedActualPostcode = postcodeMatch.Success ? postcodeMatch.Value : string.Empty;
            }

            if (!string.IsNullOrWhiteSpace(maskedActualPostcode))
            {
                // Stored postcodes are compared whole and without regard to case. A null entry
                // among the supporting postcodes would throw.
                result = supportingPostcodes.Any(postcode => postcode.Equals(maskedActualPostcode, StringComparison.OrdinalIgnoreCase));
            }

            return result;
        }

        private static Dictionary<GazetteerType, int> InitializeMatchScoring()
        {
            return new Dictionary<GazetteerType, int>
            {
                {GazetteerType.DependentLocality, NonRealValueMatch },
                {GazetteerType.DoubleDependentLocality, NonRealValueMatch },
                {GazetteerType.Locality, NonRealValueMatch },
                {GazetteerType.Province, NonRealValueMatch }
            };
        }
    }
}
