using Synonor.Drademex.Standardize.Model.Validator;
using System;
using System.Linq;

namespace Synonor.Drademex.Standardize.Model.Validator.ModelValidator
{
    /// <summary>
    /// Validator class for <see cref="DescriptiveEvent"/>
    /// </summary>
    internal class DescriptiveEventValidator : BaseValidator<DescriptiveEvent>
    {
        /// <summary>
        /// Errors are collected across the checks for one call, so this instance must not be shared
        /// between concurrent validations.
        /// </summary>
        private ValidationResult _result;

        /// <summary>
        /// Initializes a new instance of the <see cref="DescriptiveEventValidator"/> class.
        /// </summary>
        public DescriptiveEventValidator(Context context) : base(context)
        {
        }

        /// <summary>
        /// Validate instance of <see cref="DescriptiveEvent"/>.
        /// </summary>
        /// <param name="value"><see cref="DescriptiveEvent"/> to be validated.</param>   
        /// <exception cref="ArgumentNullException">Throws if <paramref name ="value"/> value is null.</exception>
        /// <exception cref="ValidationException">Throws if validation error occurs regarding the specified value.</exception>    
        public override void Validate(DescriptiveEvent value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            _result = ValidateProperty(value);
            ValidateUniqueDescription(value);

            if (_result.HasError)
            {
                throw new ValidationException(_result);
            }
        }

        private void ValidateUniqueDescription(DescriptiveEvent value)
        {
            // The description is compared ignoring case, so "Foo" and "FOO" count as duplicates.
            var existingEvent = Context.DescriptiveEventGroup.DescriptiveEvents.Values.FirstOrDefault(
                delegate (DescriptiveEvent descriptiveEvent)
                {
                    return descriptiveEvent.Number != value.Number
                        && string.Compare(descriptiveEvent.Description, value.Description, StringComparison.OrdinalIgnoreCase) == 0;
                });

            // A match on the same Number is the event itself being edited, so it is not counted as
            // a duplicate.
            if (existingEvent != null && existingEvent.Number != value.Number)
            {
                _result.AddPropertyError(nameof(DescriptiveEvent.Description), "Description must be unique.");
            }
        }
    }
}
