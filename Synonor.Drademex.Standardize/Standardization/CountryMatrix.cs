namespace Synonor.Drademex.Standardize.Standardization
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using log4net;
    using Model;

    /// <summary>
    /// Contains all probability information about country code and location in freeformat address
    /// </summary>
    internal class CountryMatrix
    {
        #region Private member variables

        private ILog _log = LogManager.GetLogger(typeof(CountryMatrix));

        #endregion

        #region Private Member Variables

        /// <summary>
        /// the line country probability collection
        /// </summary>
        private ArrayList _countryProbabilityList = new ArrayList();
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the country matrix.
        /// </summary>
        public LineCountryProbability[] GetCountryMatrix()
        {
            // The copy is taken so that callers cannot change the internal list.
            LineCountryProbability[] result = new LineCountryProbability[this._countryProbabilityList.Count];

            this._countryProbabilityList.CopyTo(result, 0);

            return result;
        }

        /// <summary>
        /// Changes the probability.
        /// </summary>
        /// <param name="countryCode">The country code.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="line">The line.</param>
        /// <param name="probabilityType">Type of the probability.</param>
        /// <exception cref="StandardizeException">
        /// Have more than 1 probability record for specific country in same line
        /// </exception>
        public int ChangeProbability(string countryCode, int amount, int line, CountryProbabilityType probabilityType)
        {
            int currentValue = 0;
            //// find the probability record with same country code and line number
            IEnumerable<LineCountryProbability> matches = this._countryProbabilityList.Cast<LineCountryProbability>().Where(lineCountryProbability => (lineCountryProbability.CountryCode.Equals(countryCode) && lineCountryProbability.Line.Equals(line) && lineCountryProbability.ProbabilityType.Equals(probabilityType)));

            int count = matches.Count();
            switch (count)
            {
                case 0:
                    //// no record found, create one and add to the list
                    LineCountryProbability lineCountryProbability = new LineCountryProbability() { Probability = amount, CountryCode = countryCode, Line = line, ProbabilityType = probabilityType };
                    this._countryProbabilityList.Add(lineCountryProbability);
                    currentValue = amount;
                    break;
                case 1:
                    //// record found, plus the probability up
                    LineCountryProbability lineCountryProbabilitySingle = matches.First();
                    lineCountryProbabilitySingle.Probability += amount;
                    currentValue = lineCountryProbabilitySingle.Probability;
                    break;

                // Only ChangeProbability adds records, so more than one match for a key would mean
                // the list has been corrupted.
                default:
                    _log.Error("Have more than 1 probability record for specific country in same line");
                    throw new StandardizeException("Have more than 1 probability record for specific country in same line.");
            }

            return currentValue;
        }

        /// <summary>
        /// Gets the probability.
        /// </summary>
        /// <param name="countryCode">The country code.</param>
        /// <param name="probabilityType">Type of the probability.</param>
        public int? GetProbability(string countryCode, CountryProbabilityType probabilityType)
        {
            // Lines are summed for one type, for example 3 on line 1 and 4 on line 2 give 7. Null
            // means there is no record, which is different from a total of 0.
            IEnumerable<int> results = this._countryProbabilityList.Cast<LineCountryProbability>().Where(lineCountryProbability => lineCountryProbability.CountryCode.Equals(countryCode) && lineCountryProbability.ProbabilityType.Equals(probabilityType)).Select(lineCountryProbability => lineCountryProbability.Probability);
            if (results.Count() < 1)
            {
                return null;
            }

            return results.Sum();
        }

        /// <summary>
        /// Gets the probability.
        /// </summary>
        /// <param name="countryCode">The country code.</param>
        /// <param name="line">The line.</param>
        /// <param name="probabilityType">Type of the probability.</param>
        /// <exception cref="KeyNotFoundException">
        /// No probability record for the country in the line.
        /// </exception>
        /// <exception cref="StandardizeException">
        /// Have more than 1 probability record for specific country in the same line.
        /// </exception>
        public int GetProbability(string countryCode, int line, CountryProbabilityType probabilityType)
        {
            int value = 0;
            IEnumerable<LineCountryProbability> results = this._countryProbabilityList.Cast<LineCountryProbability>().Where(lineCountryProbability => lineCountryProbability.CountryCode.Equals(countryCode) && lineCountryProbability.Line.Equals(line) && lineCountryProbability.ProbabilityType.Equals(probabilityType));

            int count = results.Count();
            switch (count)
            {
                case 0:
                    // Unlike the overload without a line, a missing record here throws rather than
                    // returning null.
                    throw new KeyNotFoundException();
                case 1:
                    value = results.First().Probability;
                    break;
                default:
                    _log.Error("Have more than 1 probability record for specific country in the same line.");
                    throw new StandardizeException("Have more than 1 probability record for specific country in the same line..");
            }

            return value;
        }

        /// <summary>
        /// Gets the total country probability.
        /// </summary>
        /// <param name="countryCode">The country code.</param>
        public int? GetTotalCountryProbability(string countryCode)
        {
            IEnumerable<LineCountryProbability> matches = this._countryProbabilityList.Cast<LineCountryProbability>().Where(lineCountryProbability => lineCountryProbability.CountryCode.Equals(countryCode));
            int? result = null;
            if (matches.Count() == 0)
            {
                return result;
            }

            // All lines and all probability types are added together.
            result = matches.Sum(item => item.Probability);
            return result;
        }

        /// <summary>
        /// Returns a string representation of this instance.
        /// </summary>
        /// <returns>A string representation of this instance.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (LineCountryProbability lineCountryProbability in this._countryProbabilityList)
            {
                sb.AppendLine(lineCountryProbability.ToString());
            }

            return sb.ToString();
        }
        #endregion
    }
}
