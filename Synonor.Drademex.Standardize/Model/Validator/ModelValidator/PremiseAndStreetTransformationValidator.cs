/*
 * Validates a premise-and-street Transformation by running checks in a fixed order and throwing a
 * ValidationException at the first one that fails, so each call reports at most one kind of
 * problem. Property attributes are checked first, then the explicit and OR rules on the patterns
 * via ValidationUtility, then the layout of the match lines, then their classifications, and
 * finally that the output pattern is not wholly blank.
 */
using Synonor.Drademex.Standardize.Model.Validator;
using System;
using System.Linq;

namespace Synonor.Drademex.Standardize.Model.Validator.ModelValidator
{
    /// <summary>
    /// Validator class for <see cref="Transformation"/>
    /// </summary>
    internal class PremiseAndStreetTransformationValidator : BaseValidator<Transformation>
    {
        private const string ErrorAtFirstLine = "Empty line is not allowed in first {0}.";
        private const string ErrorBetweenLine = "Empty line is not allowed in between {0}.";
        private const string ErrorAtEndLine = "Empty line is not allowed at the end of {0}.";
        /// <summary>
        /// Classification value that marks a match line as unclassified; both classification checks
        /// below compare each match line against it.
        /// </summary>
        private const string Unclassified = "Unclassified";

        /// <summary>
        /// Initializes a new instance of the <see cref="PremiseAndStreetTransformationValidator"/> class.
        /// </summary>
        public PremiseAndStreetTransformationValidator(Context context) : base(context)
        {
        }

        /// <summary>
        /// Validate instance of <see cref="Transformation"/>.
        /// </summary>
        /// <param name="value"><see cref="Transformation"/> to be validated.</param>   
        /// <exception cref="ArgumentNullException">Throws if <paramref name ="value"/> value is null.</exception>
        /// <exception cref="ValidationException">Throws if validation error occurs regarding the specified value.</exception>    
        public override void Validate(Transformation value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            var validationResult = ValidateProperty(value);
            if (validationResult.HasError)
            {
                throw new ValidationException(validationResult);
            }

            if (value.TransformType == TransformType.Explicit)
            {
                ValidationUtility.ValidateExplicitNoAnyPattern(value.MatchPattern);
            }

            ValidationUtility.ValidateOrGroupHasUniqueCharacters(value.DisplayPattern);
            ValidationUtility.ValidateOrIsNotPairedWithAnyPattern(value.DisplayPattern);
            ValidationUtility.ValidateOrUsage(value.DisplayPattern);

            // The between check runs first and rejects a leading empty line, so whenever any match
            // line exists the end check finds at least one non-empty line. With no match lines at
            // all, the between check passes and the end check's Last call throws
            // InvalidOperationException.
            ValidationUtility.ValidateNoEmptyLineBetweenMatchLines(value.MatchLines.ToList());
            ValidationUtility.ValidateNoEmptyLineAtTheEndOfMatchLines(value.MatchLines.ToList());

            // An explicit transformation is rejected if any match line is Unclassified. The next
            // check then requires at least one line that is not, so an implicit transformation may
            // mix unclassified and classified lines.
            if (IsMatchLineContainUnclassifiedLine(value) && value.TransformType == TransformType.Explicit)
            {
                var validationExplicitResult = new ValidationResult();
                validationExplicitResult.AddError("Explicit Transformation cannot contain Unclassified Classification.");
                throw new ValidationException(validationExplicitResult);
            }

            ValidateMatchLineHasAtLeastOneClassification(value);
            ValidateNoEmptyOutputLineGroup(value.OutputLines);
        }

        private static void ValidateNoEmptyOutputLineGroup(System.Collections.Generic.IList<System.Collections.Generic.Dictionary<string, PatternLine>> outputLines)
        {
            // Passes as soon as any output group has a line with items, so the error fires only
            // when every group is blank or there are no groups. For example, groups [all empty]
            // and [one line with 2 items] pass. This differs from
            // ValidationUtility.ValidateNoEmptyOutputLines, which the other transformation
            // validators call on each group separately.
            foreach (var outputLine in outputLines)
            {
                var countNotEmptyOutputLine = outputLine.Values.Where(x => x.Items.Count > 0).Count();
                if (countNotEmptyOutputLine > 0)
                {
                    return;
                }
            }
            var validationResult = new ValidationResult();
            validationResult.AddError("Output Pattern is totally blank.");
            throw new ValidationException(validationResult);
        }

        private static void ValidateMatchLineHasAtLeastOneClassification(Transformation value)
        {
            if (!IsMatchLineContainAtLeastOneClassification(value))
            {
                var validationResult = new ValidationResult();
                validationResult.AddError("Match Lines must have at least one Premise And Street Classification.");
                throw new ValidationException(validationResult);
            }
        }

        private static bool IsMatchLineContainUnclassifiedLine(Transformation value)
        {
            // The foreach casts every match line to PremiseAndStreetPatternLine, so a line of
            // another type throws InvalidCastException.
            foreach (PremiseAndStreetPatternLine matchLine in value.MatchLines)
            {
                if (matchLine.Classification.Equals(Unclassified))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsMatchLineContainAtLeastOneClassification(Transformation value)
        {
            // Returns true at the first line whose Classification differs from Unclassified; an
            // empty MatchLines collection returns false, which makes the caller throw.
            foreach (PremiseAndStreetPatternLine matchLine in value.MatchLines)
            {
                if (!matchLine.Classification.Equals(Unclassified))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
