/*
 * Validates gazetteer settings by collecting every problem into one ValidationResult and then
 * throwing a single ValidationException if any were found. Attribute-based property checks run
 * first. Four range checks then run for every GazetteerType, and a final check confirms that the
 * postcode mask compiles as a regular expression. The _result field is replaced at the start of
 * each Validate call, so errors from earlier calls are not carried over.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Synonor.Drademex.Standardize.Model.Validator
{
    /// <summary>
    /// Validates gazetteer settings.
    /// </summary>
    internal class GazetteerSettingsValidator : BaseValidator<GazetteerSettings>
    {
        /// <summary>
        /// Inclusive bounds. A bonus must be 0..9999 and a penalty -9999..0. Alias and abbreviated
        /// match scores may be -9999..9999. For example, a bonus of 10000 or a penalty of 5 is
        /// reported as an error.
        /// </summary>
        private const int BonusMinimum = 0;
        private const int BonusMaximum = 9999;
        private const int PenaltyMinimum = -9999;
        private const int PenaltyMaximum = 0;
        private const int MatchScoreMinimum = -9999;
        private const int MatchScoreMaximum = 9999;

        /// <summary>
        /// Each of these strings is used twice: as a switch label in ValidateLocalityBestFitScore
        /// and as the quoted name in its error message. A scoreType that matches none of the labels
        /// never produces an error.
        /// </summary>
        private const string AgreeWithPostcode = "Agree With Postcode";
        private const string DisagreeWithPostcode = "Disagree With Postcode";
        private const string AliasMatch = "Alias Match";
        private const string AbbreviatedMatch = "Abbreviated Match";

        private ValidationResult _result;

        /// <summary>
        /// Initializes a new instance of GazetteerSettingsValidator.
        /// </summary>
        public GazetteerSettingsValidator(Context context)
            : base(context)
        { 
        }

        /// <summary>
        /// Validates the specified gazetteer settings.
        /// </summary>
        public override void Validate(GazetteerSettings value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            _result = ValidateProperty(value);

            // Validate the gazetteer's scores.
            _result = ValidateLocalityBestFitScore(value, _result, DisagreeWithPostcode);
            // The order of these calls sets the order of the messages in the result. Disagree
            // errors come first, then Agree, Alias and Abbreviated.
            _result = ValidateLocalityBestFitScore(value, _result, AgreeWithPostcode);
            _result = ValidateLocalityBestFitScore(value, _result, AliasMatch);
            _result = ValidateLocalityBestFitScore(value, _result, AbbreviatedMatch);

            // Validates the postcode mask regex can compile.
            _result = ValidateRegexByCompilation(value, _result);

            // Only one exception is thrown, carrying every error gathered above. A caller
            // therefore sees all problems at once instead of only the first one.
            if (_result.HasError)
            {
                throw new ValidationException(_result);
            }
        }

        /// <summary>
        /// Checks one score kind across every GazetteerType value and adds one error for each type
        /// whose score is out of range. For example, with scoreType "Alias Match", the {0} in
        /// errorPattern becomes the enum member name of each failing type.
        /// </summary>
        private static ValidationResult ValidateLocalityBestFitScore(
            GazetteerSettings gazetteerSettings, 
            ValidationResult result, 
            string scoreType)
        {
            // Prepare a part of the error message.
            string errorPattern = "\"" + scoreType + "\"" + " value for {0} has invalid range.";

            foreach (GazetteerType gazetteerType in Enum.GetValues(typeof(GazetteerType)))
            {
                // The flag is reset for each gazetteer type, so every type's range is judged on
                // its own.
                bool error = false;

                switch (scoreType)
                {
                    case AgreeWithPostcode:
                        int bonus = gazetteerSettings.GetSupportingPostcodeBonus(gazetteerType);
                        if ((bonus < BonusMinimum) || (bonus > BonusMaximum))
                        {
                            error = true;
                        }

                        break;
                    case DisagreeWithPostcode:
                        int penalty = gazetteerSettings.GetNotSupportingPostcodePenalty(gazetteerType);
                        if ((penalty < PenaltyMinimum) || (penalty > PenaltyMaximum))   
                        {
                            error = true;
                        }

                        break;
                    case AliasMatch:
                        int aliasMatch = gazetteerSettings.GetAliasMatchScoring(gazetteerType);
                        if ((aliasMatch < MatchScoreMinimum) || (aliasMatch > MatchScoreMaximum))
                        {
                            error = true;
                        }

                        break;
                    case AbbreviatedMatch:
                        int abbreviatedmatch = gazetteerSettings.GetAbbreviatedMatchScoring(gazetteerType);
                        if ((abbreviatedmatch < MatchScoreMinimum) || (abbreviatedmatch > MatchScoreMaximum))
                        {
                            error = true;
                        }

                        break;
                }

                if (error)
                {
                    string formattedErrorPattern = string.Format(CultureInfo.InvariantCulture, errorPattern, Enum.GetName(typeof(GazetteerType), gazetteerType));
                    result.AddError(formattedErrorPattern);
                }
            }

            return result;
        }

        private static ValidationResult ValidateRegexByCompilation(GazetteerSettings gazetteerSettings, ValidationResult result)
        {
            try
            {
                // A null, empty or whitespace-only mask is treated as "no mask" and is not
                // compiled.
                if (!string.IsNullOrWhiteSpace(gazetteerSettings.PostcodeMask))
                {
                    // The match result is discarded. The call exists only to make Regex parse the
                    // pattern, which throws an ArgumentException for invalid syntax.
                    Regex.IsMatch(string.Empty, gazetteerSettings.PostcodeMask);
                }
            }
            catch(ArgumentException argumentException)
            {
                // The parser's own message is appended, so the user sees why the pattern failed to
                // compile.
                string errorMessage = string.Format(CultureInfo.InvariantCulture, "Invalid Regex for Postcode Mask: {0}", argumentException.Message);
                result.AddError(errorMessage);
            }

            return result;
        }
    }
}
