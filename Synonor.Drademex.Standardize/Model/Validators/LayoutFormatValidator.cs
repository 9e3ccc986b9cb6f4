/*
 * Validates a LayoutFormat by gathering all errors into one ValidationResult and throwing a single
 * ValidationException if any exist. Property attributes are checked first. The layout must then
 * have between 1 and 15 lines, every non-blank line must hold at least one item, and the non-blank
 * lines must contain a premise-and-street item, a gazetteer item and a postcode item. The lookup
 * sets used by the mandatory-element check are built once in the constructor from the context's
 * global configuration.
 */
using Synonor.Drademex.Standardize.Model.Validator;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Synonor.Drademex.Standardize.Model.Validators
{
    /// <summary>
    /// Validate LayoutFormat model.
    /// </summary>
    internal class LayoutFormatValidator : BaseValidator<LayoutFormat>
    {
        /// <summary>
        /// Names of the sub-classifications under the line classification named "PremiseAndStreet",
        /// compared case-insensitively.
        /// </summary>
        private HashSet<string> _premiseLineSubClassification;
        private HashSet<string> _gazetteerClassifications;

        /// <summary>
        /// Initialize a new instance of LayoutFormatValidator.
        /// </summary>
        public LayoutFormatValidator(Context context) : base(context)
        {
            // First throws InvalidOperationException if the global configuration has no line
            // classification named "PremiseAndStreet", so the constructor fails before any
            // validation can run.
            var premiseAndStreetLineClassification = Context.GlobalConfiguration.LineClassifications.Values.First(l => l.Name == "PremiseAndStreet");
            _premiseLineSubClassification = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var lineSubClassification in premiseAndStreetLineClassification.LineSubClassification)
            {
                _premiseLineSubClassification.Add(lineSubClassification.Name);
            }

            // Fixed set of classification names that count as gazetteer elements, compared
            // case-insensitively.
            _gazetteerClassifications = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "DependentLocality", "Locality", "Province", "DoubleDependentLocality" };
        }

        /// <summary>
        /// Validate a single LayoutFormat.
        /// </summary>
        /// <param name="value">Specifies the LayoutFormat to be validated.</param>
        public override void Validate(LayoutFormat value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            ValidationResult validationResult = ValidateProperty(value);

            // Every check runs even after an earlier one fails. An empty layout therefore reports
            // "cannot be empty" together with all three missing-element errors.
            ValidateLayoutNotEmpty(value, validationResult);
            ValidateLayoutLinesCount(value, validationResult);
            ValidateNonBlankLines(value, validationResult);
            ValidateManadatoryElements(value, validationResult, _premiseLineSubClassification, _gazetteerClassifications);

            if (validationResult.HasError)
            {
                throw new ValidationException(validationResult);
            }
        }

        private static void ValidateLayoutNotEmpty(LayoutFormat value, ValidationResult result)
        {
            if (value.LayoutLines.Count < 1)
            {
                result.AddError("Layout format cannot be empty.");
            }
        }

        private static void ValidateLayoutLinesCount(LayoutFormat value, ValidationResult result)
        {
            // Up to 15 lines are allowed: 15 passes and 16 fails.
            if (value.LayoutLines.Count > 15)
            {
                result.AddError(string.Format(CultureInfo.InvariantCulture, "Layout format cannot have more than {0} lines.", 15));
            }
        }

        private static void ValidateNonBlankLines(LayoutFormat value, ValidationResult result)
        {
            // Lines marked blank may have zero items; any other line with no items fails.
            if (value.LayoutLines.Any(x => !x.IsBlank && (x.LayoutItems.Count == 0)))
            {
                result.AddError("Lines that are not intended to be blank cannot be empty.");
            }
        }

        private static void ValidateManadatoryElements(LayoutFormat value, ValidationResult result, HashSet<string> premiseLineSubClassification, HashSet<string> gazetteerClassifications)
        {
            bool isPremiseAndStreetElementExist = false;
            bool isGazetteerElementExist = false;
            bool isPostcodeElementExist = false;

            var nonBlankLines = value.LayoutLines.Where(x => !x.IsBlank);
            foreach (LayoutLine line in nonBlankLines)
            {
                foreach (var lineItem in line.LayoutItems.Where(x => x is LayoutClassificationItem))
                {
                    var lineClassificationItem = lineItem as LayoutClassificationItem;

                    if (!isPremiseAndStreetElementExist &&
                        premiseLineSubClassification.Contains(lineClassificationItem.ClassificationName))
                    {
                        isPremiseAndStreetElementExist = true;
                    }

                    if (!isGazetteerElementExist &&
                        gazetteerClassifications.Contains(lineClassificationItem.ClassificationName))
                    {
                        isGazetteerElementExist = true;
                    }

                    // Postcode is identified by the literal name "Postcode", compared
                    // case-insensitively, and not by a lookup set.
                    if (!isPostcodeElementExist && 
                        lineClassificationItem.ClassificationName.Equals("Postcode", System.StringComparison.OrdinalIgnoreCase))
                    {
                        isPostcodeElementExist = true;
                    }

                    if (isPremiseAndStreetElementExist && isGazetteerElementExist && isPostcodeElementExist)
                    {
                        return;
                    }
                }
            }

            // Each missing kind adds its own error, so a layout lacking all three gets three
            // messages.
            if (!isPremiseAndStreetElementExist)
            {
                result.AddError("Layout format must contains at least one Premise and Street element.");
            }

            if (!isGazetteerElementExist)
            {
                result.AddError("Layout format must contains at least one Gazetteer element.");
            }

            if (!isPostcodeElementExist)
            {
                result.AddError("Layout format must contains Postcode element.");
            }
        }
    }
}
