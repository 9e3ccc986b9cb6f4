/*
 * Scores how strongly a line fits each configured line classification. A score starts from the
 * value the work-in-progress holds for the line and classification. It then adds the probabilities
 * of that line's found tokens whose names the configuration lists as contributors. A missing
 * stored value yields null and skips the token step. The other methods score every configured
 * classification and either return all scores or only those tied for the highest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Synonor.Drademex.Standardize.Model;

namespace Synonor.Drademex.Standardize.Standardization
{
    internal class LineProbabilityCalculation
    {
        private IStandardizeWorkInProgress _workInProgress;

        private IConfiguration _configuration;

        internal LineProbabilityCalculation(IStandardizeWorkInProgress workInProgress, IConfiguration configuration)
        {
            _workInProgress = workInProgress;
            _configuration = configuration;
        }

        /// <summary>
        /// Example: a stored value of 20, contributors X and Y, and found tokens X = 5 and X = 3
        /// with none named Y give 28. First throws when no configured classification matches the
        /// name ignoring case, while token names are compared exactly.
        /// </summary>
        internal int? GetLineProbability(int lineNumber, string classification)
        {
            var lineProbability=_workInProgress.GetLineClassificationProbability(lineNumber,classification);
            if (lineProbability.HasValue)
            {
                foreach (var probabilityContributor in _configuration.LineClassifications.Values.First(c => c.Name.Equals(classification, StringComparison.OrdinalIgnoreCase)).ProbabilityContributors)
                {
                    var tokenWithProbablity =
                        _workInProgress.GetAllFoundToken(lineNumber).Where(t => t.Name == probabilityContributor).ToList();
                    if (tokenWithProbablity.Count > 0)
                    {
                        lineProbability = lineProbability + tokenWithProbablity.Sum(t => t.Probability);
                    }
                }
                return lineProbability;
            }
            return null;
        }

        /// <summary>
        /// Dictionary.Add throws if two configured classifications share a name.
        /// </summary>
        internal IDictionary<string, int?> GetLineProbabilities(uint lineNumber)
        {
            var lineClassifications = _configuration.LineClassifications.Values;
            IDictionary<string, int?> lineClassificationProbabilities= new Dictionary<string, int?>();
            foreach (var classification in lineClassifications)
            {
                var name = classification.Name;
                var probability = GetLineProbability((int) lineNumber, name);
                lineClassificationProbabilities.Add(name, probability);
            }
            return lineClassificationProbabilities;
        }

        internal IDictionary<string, int> GetHighestLineProbabilities(uint lineNumber)
        {
            var lineClassifications = _configuration.LineClassifications.Values.Select(classification => classification.Name);
            return GetHighestLineProbabilities(lineNumber, lineClassifications);
        }

        /// <summary>
        /// Max skips null scores and returns null when every score is null or none exist, leaving
        /// the result empty. Example: A = 30, B = 30, C = null and D = 10 return A and B, each with
        /// 30.
        /// </summary>
        internal IDictionary<string, int> GetHighestLineProbabilities(uint lineNumber, IEnumerable<string> lineClassifications)
        {
            IDictionary<string, int?> lineClassificationProbabilities = new Dictionary<string, int?>();
            foreach (var classification in lineClassifications)
            {
                lineClassificationProbabilities.Add(classification, GetLineProbability((int)lineNumber, classification));
            }

            IDictionary<string, int> lineProbabilities = new Dictionary<string, int>();
            var maxValue = lineClassificationProbabilities.Max(e => e.Value);
            if (maxValue != null)
            {
                foreach (var lineClassificationProbability in lineClassificationProbabilities)
                {
                    if (lineClassificationProbability.Value == maxValue)
                    {
                        lineProbabilities.Add(lineClassificationProbability.Key, lineClassificationProbability.Value.Value);
                    }
                }
            }
            return lineProbabilities;
        }
    }
}
