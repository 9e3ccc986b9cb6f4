/*
 * Holds the input lines and the default-country setting for one standardization transaction.
 * AddLine caps lines that are not explicitly classified at ten, while explicitly classified lines
 * are always stored. SetISO3166 replaces country, probability and force flag together, so the last
 * call wins. Lines are exposed only through the explicit interface property, as a read-only
 * wrapper over the live list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Synonor.Drademex.Standardize.Model;

namespace Synonor.Drademex.Standardize.Standardization
{
    internal class StandardizeTransactionInput : IStandardizeTransactionInput
    {
        /// <summary>
        /// The cap counts only lines whose IsExplicitClassification is false.
        /// </summary>
        private const int MAX_ADDRESS_LINE = 10;

        private List<StandardizeInputLine> _addressElements;

        private CountryDetail _defaultCountry;

        private int _defaultCountryProbability;

        private bool _forceDefaultCountry;

        internal StandardizeTransactionInput(StandardizeSessionParameter sessionParameter)
        {
            _addressElements = new List<StandardizeInputLine>();
            this.SessionParameter = sessionParameter;
        }

        /// <summary>
        /// ReadOnlyCollection is a view, not a copy, so lines added later also appear in a
        /// collection obtained earlier.
        /// </summary>
        ReadOnlyCollection<StandardizeInputLine> IStandardizeTransactionInput.Lines
        {
            get { return new ReadOnlyCollection<StandardizeInputLine>(_addressElements); }
        }

        public CountryDetail DefaultCountry
        {
            get
            {
                return _defaultCountry;
            }
        }

        public int DefaultCountryProbability
        {
            get
            {
                return _defaultCountryProbability;
            }
        }

        public bool IsDefaultCountryForced
        {
            get { return _forceDefaultCountry; }
        }

        public StandardizeSessionParameter SessionParameter { get; set; }

        public void AddLine(StandardizeInputLine inputLine)
        {
            if (inputLine.IsExplicitClassification)
            {
                _addressElements.Add(inputLine);
                return;
            }
            // The count is taken before adding. With ten non-explicit lines already stored, the
            // eleventh throws and is not stored; explicit lines never count toward the cap.
            if (_addressElements.Where(line => !line.IsExplicitClassification).Count() >= MAX_ADDRESS_LINE)
            {
                throw new StandardizeException("Number of address element exceed the maximum of:" + MAX_ADDRESS_LINE);
            }

            _addressElements.Add(inputLine);
        }

        /// <summary>
        /// All three fields are overwritten on each call, so a forced setting is lost if a later
        /// non-forced call follows, and vice versa.
        /// </summary>
        public void SetISO3166(CountryDetail defaultCountry, int probability, bool isForce)
        {
            _defaultCountry = defaultCountry;
            _defaultCountryProbability = probability;
            _forceDefaultCountry = isForce;
        }
    }
}
