/*
 * Copies a session's default country, its influence value and its report output path into
 * read-only fields when constructed, so later changes on the session do not reach an existing
 * instance.
 */
using Synonor.Drademex.Standardize.Model;

namespace Synonor.Drademex.Standardize.Standardization
{
    internal class StandardizeSessionParameter
    {
        private CountryDetail _defaultCountry;

        private int _defaultCountryProbability;

        private string _analysisOutputPath;

        /// <summary>
        /// If the session never had SetDefaultCountry called, the copied country is null and the
        /// influence is zero.
        /// </summary>
        public StandardizeSessionParameter(StandardizeSession session)
        {
            _defaultCountry = session.DefaultCountry;
            _defaultCountryProbability = session.DefaultCountryProbability;
            // Unless the session's ReportOutputPath was changed, this is the system temp path.
            _analysisOutputPath = session.ReportOutputPath;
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

        public string AnalysisOutputPath
        {
            get
            {
                return _analysisOutputPath;
            }
        }
    }
}
