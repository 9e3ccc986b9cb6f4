/*
 * Builds per-country, per-line probability scores from a flat list of spotting results and answers
 * questions about them. The constructor groups the entries by country code. Each query method
 * regroups one country's entries by line number into a list whose index is the line number. The
 * summed spotting probability on each line is then raised by that line's classification
 * probability, read from the work-in-progress object. GetCountryProbabilities totals these per
 * country and adds the default-country probability. GetCountryLineIndex picks the best "Country"
 * line, and ToString dumps the per-type view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using log4net;

namespace Synonor.Drademex.Standardize.Standardization
{
    /// <summary>
    /// Country probability calculation
    /// </summary>
    internal class CountryProbabilityCalculation
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(CountryProbabilityCalculation));

        /// <summary>
        /// Country probability
        /// </summary>
        private Dictionary<string, IEnumerable<LineCountryProbability>> _countryMatrix;

        /// <summary>
        /// work in process object
        /// </summary>
        private IStandardizeWorkInProgress _workInProgress;

        /// <summary>
        /// transaction input
        /// </summary>
        private IStandardizeTransactionInput _input;

        /// <summary>
        /// Initializes a new instance of the <see cref="CountryProbabilityCalculation"/> class.
        /// </summary>
        /// <param name="countryMatrix">List of country-line probability</param>
        /// <param name="workInProgress">Current processing net address object</param>
        /// <param name="input">transaction input</param>
        public CountryProbabilityCalculation(IEnumerable<LineCountryProbability> countryMatrix,
            IStandardizeWorkInProgress workInProgress, IStandardizeTransactionInput input)
        {
            _countryMatrix = new Dictionary<string, IEnumerable<LineCountryProbability>>();
            _workInProgress = workInProgress;
            _input = input;

            // Each country code appears once as a group key, so Add never meets a duplicate key
            // here.
            foreach (var countryGroup in countryMatrix.GroupBy(e => e.CountryCode))
            {
                var countryCode = countryGroup.Key;
                // The group is materialised into a list so that later queries enumerate stored
                // entries instead of re-running the grouping.
                var countryProbabilities = countryGroup.ToList();
                _countryMatrix.Add(countryCode, countryProbabilities);
            }
        }

        /// <summary>
        /// Gets all country code
        /// </summary>
        private IEnumerable<string> Countries
        {
            get
            {
                // Snapshot of the keys; the country set is fixed once the constructor finishes.
                return _countryMatrix.Keys.ToArray();
            }
        }

        /// <summary>
        /// Gets the line probability grouping by probability type
        /// </summary>
        /// <param name="countryCode">Country Code</param>
        /// <returns>Line probability grouping by line</returns>
        public Dictionary<CountryProbabilityType, double> GetAllLineProbabilityByProbabilityType(string countryCode)
        {
            var lineProbabilities = new Dictionary<CountryProbabilityType, double>();

            // Per-line values already include the classification bonus added in
            // GetLineProbabilitiesByProbabilityType.
            var result = this.GetLineProbabilitiesByProbabilityType(countryCode);

            foreach (var lineProbability in result)
            {
                foreach (KeyValuePair<CountryProbabilityType, double> keyValuePair in lineProbability)
                {
                    if (lineProbabilities.ContainsKey(keyValuePair.Key))
                    {
                        lineProbabilities[keyValuePair.Key] += keyValuePair.Value;
                    }
                    else
                    {
                        lineProbabilities.Add(keyValuePair.Key, keyValuePair.Value);
                    }
                }
            }

            return lineProbabilities;
        }

        /// <summary>
        /// Gets the line probability grouping by probability type
        /// </summary>
        /// <param name="countryCode">Country Code</param>
        /// <returns>Line probability grouping by line</returns>
        public List<Dictionary<CountryProbabilityType, double>> GetLineProbabilitiesByProbabilityType(string countryCode)
        {
            // A null or blank code yields an empty list rather than an exception.
            if (string.IsNullOrWhiteSpace(countryCode))
            {
                return new List<Dictionary<CountryProbabilityType, double>>();
            }

            // There is no ContainsKey check here, so a code that is absent from the matrix throws
            // KeyNotFoundException from the indexer.
            var grouping = _countryMatrix[countryCode].GroupBy(e => e.Line).ToDictionary(e => e.Key, g => g.ToArray());
            // Every stored country has at least one entry, so the grouping is never empty and Max
            // cannot throw.
            var maxLine = grouping.Max(e => e.Key);
            // The capacity is only a hint; the loop below adds maxLine + 1 dictionaries.
            var lineProbabilities = new List<Dictionary<CountryProbabilityType, double>>(maxLine);

            for (int i = 0; i <= maxLine; i++)
            {
                // if the country code not appear on this line, add an empty dictionary to back
                if (!grouping.ContainsKey(i))
                {
                    lineProbabilities.Add(new Dictionary<CountryProbabilityType, double>());
                    continue;
                }

                // Probabilities of the same type on the same line are summed as doubles.
                var probabilities = grouping[i].GroupBy(e => e.ProbabilityType)
                    .ToDictionary(e => e.Key, g => (double)g.Sum(p => p.Probability));
                lineProbabilities.Add(probabilities);
            }

            for (int i = 0; i < lineProbabilities.Count; i++)
            {
                // Tracks which classification names have already received their bonus on this
                // line. When several types map to one classification, only the first type reached
                // in key order gets it.
                List<string> addedLocalityCategory = new List<string>();
                var probabilities = lineProbabilities[i];

                // The keys are copied first so that values can be written while looping.
                foreach (var countryProbabilityType in probabilities.Keys.ToArray())
                {
                    string classificationName = SetCountryProcess.CountryProbabilityTypeToClassificationMapping[countryProbabilityType];
                    if (!addedLocalityCategory.Contains(classificationName))
                    {
                        addedLocalityCategory.Add(classificationName);
                        // The line index i matches the work-in-progress line numbering because the
                        // gaps were filled above.
                        int? classificationProbability = _workInProgress.GetLineClassificationProbability(i, classificationName);

                        if (classificationProbability.HasValue)
                        {
                            probabilities[countryProbabilityType] += classificationProbability.Value;
                        }
                        else
                        {
                            // A null means the line has no probability for this classification;
                            // the type keeps only its spotting sum.
                            _log.WarnFormat("Tokens with ILC null is being tokenized - TokenType:{0}, Classification:{1}", countryProbabilityType, classificationName);
                        }
                    }
                }
            }

            return lineProbabilities;
        }

        /// <summary>
        /// Gets the line probability grouping by probability classification
        /// </summary>
        /// <param name="countryCode">Country Code</param>
        /// <returns>Line probability grouping by line</returns>
        public List<Dictionary<string, double>> GetLineProbabilitiesByClassification(string countryCode)
        {
            // Null, blank or unknown codes all yield an empty list, which makes
            // GetCountryLineIndex return null for them.
            if (string.IsNullOrWhiteSpace(countryCode))
            {
                return new List<Dictionary<string, double>>();
            }

            if (!_countryMatrix.ContainsKey(countryCode))
            {
                return new List<Dictionary<string, double>>();
            }

            var grouping = _countryMatrix[countryCode].GroupBy(e => e.Line).ToDictionary(e => e.Key, g => g.ToArray());
            var maxLine = grouping.Max(e => e.Key);
            var lineProbabilities = new List<Dictionary<string, double>>(maxLine);

            for (int i = 0; i <= maxLine; i++)
            {
                // if the country code not appear on this line, add an empty dictionary to back
                if (!grouping.ContainsKey(i))
                {
                    lineProbabilities.Add(new Dictionary<string, double>());
                    continue;
                }

                var probabilities = new Dictionary<string, double>();

                // Grouping by classification name sums together all types that share a name, so
                // each classification appears once per line.
                probabilities = grouping[i].GroupBy(e => SetCountryProcess.CountryProbabilityTypeToClassificationMapping[e.ProbabilityType])
                    .ToDictionary(e => e.Key, g => (double)g.Sum(p => p.Probability));
                lineProbabilities.Add(probabilities);
            }

            // Each classification key gets its line bonus exactly once; a null bonus is skipped
            // without logging.
            for (int i = 0; i < lineProbabilities.Count; i++)
            {
                var probabilities = lineProbabilities[i];

                foreach (var classificationName in probabilities.Keys.ToArray())
                {
                    int? classificationProbability = _workInProgress.GetLineClassificationProbability(i, classificationName);

                    if (classificationProbability.HasValue)
                    {
                        probabilities[classificationName] += classificationProbability.Value;
                    }
                }
            }

            return lineProbabilities;
        }

        /// <summary>
        /// Gets the country probability
        /// </summary>
        /// <returns>Country probabilities dictionary</returns>
        public Dictionary<string, double> GetCountryProbabilities()
        {
            var result = new Dictionary<string, double>();

            foreach (var countryCode in this.Countries)
            {
                double sum = 0;
                // A country's total is the sum over every line and classification of its spotting
                // sums plus the classification bonuses.
                var probabilityGroup = this.GetLineProbabilitiesByClassification(countryCode);

                foreach (var dict in probabilityGroup)
                {
                    sum += dict.Sum(e => e.Value);
                }

                result.Add(countryCode, sum);
            }

            // The transaction default country takes precedence; the session default is used only
            // when the transaction has none.
            if (_input.DefaultCountry != null)  // Transaction default country
            {
                string defaultCountry = _input.DefaultCountry.Iso3;
                double defaultCountryProbability = _input.DefaultCountryProbability;

                // Re-apply the default country probability after the all-done calculation
                if (result.ContainsKey(defaultCountry))
                {
                    // Example: a computed total of 12 and a default probability of 20 give 32. A
                    // default country with no spotting result gets just 20 and is added as a new
                    // key.
                    defaultCountryProbability = defaultCountryProbability + result[defaultCountry];
                }

                // The indexer either adds the key or overwrites the existing total.
                result[defaultCountry] = defaultCountryProbability;
            }
            else if (_input.SessionParameter.DefaultCountry != null)
            {
                string defaultCountry = _input.SessionParameter.DefaultCountry.Iso3;
                double defaultCountryProbability = _input.SessionParameter.DefaultCountryProbability;

                // Re-apply the default country probability after the all-done calculation
                if (result.ContainsKey(defaultCountry))
                {
                    // Same combination as above, using the session values.
                    defaultCountryProbability = defaultCountryProbability + result[defaultCountry];
                }

                result[defaultCountry] = defaultCountryProbability;
            }

            return result;
        }

        /// <summary>
        /// Get the last index of line that has the maximum probability of the Country classification
        /// </summary>
        /// <param name="countryCode">Country code</param>
        /// <returns>The last index of the line that has the maximum probability of the Country classification</returns>
        public int? GetCountryLineIndex(string countryCode)
        {
            // Empty when the code is null, blank or unknown, so the loop is skipped and null is
            // returned.
            var lines = this.GetLineProbabilitiesByClassification(countryCode);
            double? maxCountryProb = null;
            int? result = null;

            for (int i = 0; i < lines.Count; i++)
            {
                var line = lines[i];

                if (line.ContainsKey("Country"))
                {
                    double probCountry = line["Country"];

                    // The first line that has a Country score seeds the maximum.
                    if (!maxCountryProb.HasValue)
                    {
                        maxCountryProb = probCountry;
                        result = i;
                    }
                    else if (probCountry >= maxCountryProb)
                    {
                        maxCountryProb = probCountry;
                        result = i;
                    }
                }
            }

            // Null when no line carries a "Country" classification.
            return result;
        }

        /// <summary>
        /// Get overridden ToString method
        /// </summary>
        /// <returns>A string that represents the current object</returns>
        public override string ToString()
        {
            StringBuilder logBuilder = new StringBuilder();
            logBuilder.AppendLine();
            logBuilder.AppendLine("Country spotting tokens(by line):");

            // One row is written per country and per line, including empty lines, e.g. "ABC, 2,
            // Country(15), ".
            foreach (var countryCode in this.Countries)
            {
                // This call can emit warnings through the logger, so building the string has
                // logging side effects.
                var lineProbabilities = GetLineProbabilitiesByProbabilityType(countryCode);

                for (int line = 0; line < lineProbabilities.Count; line++)
                {
                    logBuilder.AppendFormat("{0}, {1}, ", countryCode, line);

                    foreach (KeyValuePair<CountryProbabilityType, double> keyValuePair in lineProbabilities[line])
                    {
                        logBuilder.AppendFormat("{0}({1}), ", keyValuePair.Key, keyValuePair.Value);
                    }

                    logBuilder.AppendLine();
                }
            }

            return logBuilder.ToString();
        }
    }
}
