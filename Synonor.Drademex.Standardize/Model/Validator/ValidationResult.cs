using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Model.Validator
{
    /// <summary>
    /// Validation Result.
    /// </summary>
    public class ValidationResult
    {
        private IDictionary<string, string> _propertyErrors;
        private IList<string> _generalErrors;
         
        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationResult"/> class. 
        /// </summary>
        public ValidationResult()
        {
            _propertyErrors = new Dictionary<string, string>();
            _generalErrors = new List<string>();
        }

        /// <summary>
        /// Gets PropertyErrors.
        /// </summary>       
        public IDictionary<string, string> PropertyErrors
        {
            get { return _propertyErrors; }
        }

        /// <summary>
        /// Gets GeneralErrors. 
        /// </summary>
        public ReadOnlyCollection<string> GeneralErrors
        {
            // The cast holds because the constructor always assigns a List<string>; callers get a
            // read-only view and cannot add errors.
            get { return ((List<string>)_generalErrors).AsReadOnly(); }
        }

        /// <summary>
        /// Gets a value indicating whether validation has an error.
        /// </summary>
        public bool HasError
        {
            // Errors are either tied to a property or general, and either kind counts as a
            // failure.
            get { return _propertyErrors.Count > 0 || _generalErrors.Count > 0; }
        }

        /// <summary>
        /// Add Error into General Error collection.
        /// </summary>
        /// <param name="errorMessage"></param>
        internal void AddError(string errorMessage)
        {
            _generalErrors.Add(errorMessage);
        }

        /// <summary>
        /// Add Error into Property Error collection.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="errorMessage"></param>
        internal void AddPropertyError(string propertyName, string errorMessage)
        {
            // Dictionary.Add throws if the same property is reported twice, so each property can
            // hold only one error.
            _propertyErrors.Add(propertyName, errorMessage);
        }
    }
}
