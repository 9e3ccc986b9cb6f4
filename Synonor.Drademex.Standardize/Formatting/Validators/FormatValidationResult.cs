using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Formatting.Validators
{
    /// <summary>
    /// Represents a Customer validation result
    /// </summary>
    public class FormatValidationResult
    {
        #region Public methods

        /// <summary>
        /// Constructor of FormatValidationResult
        /// </summary>
        public FormatValidationResult()
        {
            // Starts empty, so HasError is false until AddError is called.
            _errors = new List<string>();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets error(s) after running validation methods against a Customer object
        /// </summary>
        public ReadOnlyCollection<string> Errors
        {
            get
            {
                // Returns a read-only wrapper over the live list, so errors added later are
                // visible through a wrapper taken earlier.
                return _errors.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets a flag that sets to true if <c>Errors</c> property contains one or more error
        /// </summary>
        public bool HasError
        {
            get
            {
                return (_errors.Count > 0);
            }
        }

        #endregion

        #region SDK Internal methods

        /// <summary>
        /// Adds an error message
        /// </summary>
        /// <param name="errorMessage">Error message</param>
        internal void AddError(string errorMessage)
        {
            // Duplicates and null messages are kept as given; each call adds one entry.
            _errors.Add(errorMessage);
        }

        #endregion

        #region Private members

        private List<string> _errors;

        #endregion
    }
}
