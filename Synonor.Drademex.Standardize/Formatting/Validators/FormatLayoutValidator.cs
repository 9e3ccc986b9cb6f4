/*
 * Checks a layout definition and reports all of its problems at once. A null layout or a null line
 * list throws ArgumentNullException immediately. Otherwise, errors for a blank name, a layout with
 * no usable element, a joinable last line and a repeated join precedence are collected into one
 * FormatValidationResult and thrown together as a FormatValidationException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Synonor.Drademex.Standardize.Formatting.Validators
{

    public class FormatLayoutValidator : IValidator<IFormatLayout>
    {
        #region public default constructor

        public FormatLayoutValidator()
        { }

        #endregion

        #region public methods

        public void Validate(IFormatLayout value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (value.FormatLayoutLines == null)
            {
                throw new ArgumentNullException("value", "The provided FormatLayoutLines in FormatLayout object cannot be null");
            }

            //the object to store the error if it happened
            FormatValidationResult formatValidationResult = new FormatValidationResult();

            if (string.IsNullOrWhiteSpace(value.Name))
            {
                formatValidationResult.AddError("Format layout name cannot be null or empty.");
            }

            ReadOnlyCollection<IFormatLayoutLine> formatLayoutLines = value.FormatLayoutLines;
            // A layout counts as empty when no line has an element that is non-empty after
            // trimming; the join checks run only for layouts that are not empty.
            if (formatLayoutLines.Count.Equals(0) || !formatLayoutLines.Any(x => AreElementsNotEmpty(x.LineElements)))
            {
                formatValidationResult.AddError("Format layout cannot be empty.");
            }
            else
            {
                // A joinable line is merged with the line after it, and the last line has none.
                if (formatLayoutLines.Last().IsJoinable)
                {
                    formatValidationResult.AddError("Last line in format layout cannot be joinable.");
                }

                if (IsJoinPrecedenceRepeated(formatLayoutLines))
                {
                    formatValidationResult.AddError("Join precedence defined in format layout cannot be repeated.");
                }
            }


            if (formatValidationResult.HasError)
            {
                //throw exception
                throw new FormatValidationException(formatValidationResult);
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Only positive precedences are compared, so lines may share 0 or a negative value: 0, 0,
        /// 1, 2 passes while 1, 3, 1 fails.
        /// </summary>
        private static bool IsJoinPrecedenceRepeated(ReadOnlyCollection<IFormatLayoutLine> element)
        {
            var joinPrecendenceInLines =
                element
                .Where(x => x.JoinPrecedence > 0)
                .Select(x => x.JoinPrecedence);

            return !joinPrecendenceInLines.Distinct().Count().Equals(joinPrecendenceInLines.Count());
        }

        /// <summary>
        /// True as soon as one element is non-empty after Trim; an empty list gives false.
        /// </summary>
        private static bool AreElementsNotEmpty(IList<string> lineElements)
        {
            if (lineElements.Count > 0)
            {
                foreach (string elementPart in lineElements)
                {
                    if (!string.IsNullOrEmpty(elementPart.Trim()))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion
    }
}
