/*
 * Collects CountryDetail entries in the order they are added and exposes them read-only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Model
{
    [Serializable]
    public class CountryResource
    {
        /// <summary>
        /// AsReadOnly wraps the live list, so a view already returned also shows details added
        /// later.
        /// </summary>
        public ReadOnlyCollection<CountryDetail> CountryDetails
        {
            get { return _countrydetails.AsReadOnly(); }
        }

        /// <summary>
        /// No null or duplicate check; whatever is passed is appended.
        /// </summary>
        public void AddCountryDetail(CountryDetail countryDetail)
        {
            _countrydetails.Add(countryDetail);
        }

        private List<CountryDetail> _countrydetails = new List<CountryDetail>();
    }
}
