namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Represent a single CSV validation result representing the validation error.
    /// </summary>    
    public class CsvValidationResult
    {
        private string _tokenName;
        /// <summary>
        /// Null means the error concerns the whole file rather than a single row.
        /// </summary>
        private int? _rowNumber;
        private string _error;

        /// <summary>
        /// Gets or sets the name of the token that failed to load. Value could be empty for row level based error.
        /// </summary>
        public string TokenName
        {
            get
            {
                return _tokenName;
            }

            set
            {
                _tokenName = value;
            }
        }

        /// <summary>
        /// Gets the one-based index of the row that failed to load. Value could be null for file level based error.
        /// </summary>
        public int? RowNumber
        {
            get
            {
                return _rowNumber;
            }

            set
            {
                // Stores null as null and any other value unchanged.
                _rowNumber = (value != null) ?
                    new int?(value.Value) :
                    null;
            }
        }

        /// <summary>
        /// Gets or sets the description of the error.
        /// </summary>
        public string Error
        {
            get
            {
                return _error;
            }

            set
            {
                _error = value;
            }
        }
    }
}
