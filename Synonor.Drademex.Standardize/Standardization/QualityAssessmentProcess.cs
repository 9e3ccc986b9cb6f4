using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Synonor.Drademex.Standardize.Model;
using log4net;

namespace Synonor.Drademex.Standardize.Standardization
{
    /// <summary>
    /// Process that attempts to assess the overall quality of finding an address 
    /// </summary>
    internal class QualityAssessmentProcess : ProcessBase
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(QualityAssessmentProcess));

        /// <summary>
        /// Gazetteer classifications
        /// </summary>
        private HashSet<string> _gazetteerClassifications;

        /// <summary>
        /// An instance of a Log Helper 
        /// </summary>
        private ProcessLogHelper _logHelper = new ProcessLogHelper(typeof(QualityAssessmentProcess), _log);

        /// <summary>
        /// The implementation of the quality assessment of the address
        /// </summary>
        /// <param name="nonContextResource">An instance of the NonConcept</param>
        /// <param name="configuration">The configuration</param>
        /// <param name="transactionInput">The input</param>
        /// <param name="workInProgress">In Process In Operation (Data in the midstream)</param>
        internal override IStandardizeWorkInProgress DoExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            // Rebuilt on every execution, so the gazetteer set is always ready before the
            // assessments that read it.
            LoadCommonResources();

            // Each assessment can add its own event independently; the order only affects the
            // order of events and log entries.
            AssessAmbiguousClassifiedLines(nonContextResource, configuration, transactionInput, workInProgress);
            AssessUnclassifiedLines(nonContextResource, transactionInput, workInProgress);
            AssessMissingClassifications(nonContextResource, transactionInput, workInProgress);
            AssessOverridenUserKnowledge(nonContextResource, transactionInput, workInProgress);

            return workInProgress;
        }

        /// <summary>
        /// The implementation of the post-execution, triggers the saving of the log
        /// </summary>
        /// <param name="nonContextResource">The instance of NonContextResource</param>
        /// <param name="configuration">The layout configuration</param>
        /// <param name="transactionInput">The standardize input data</param>
        /// <param name="workInProgress">The data from the current process and a bridge that will be handed off to the future processes</param>
        internal override void PostExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            _logHelper.SaveLog();

            base.PostExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }

        /// <summary>
        /// Determines if the specified classification has the highest PROBABILITY
        /// compared to the other classifications on a given line number
        /// </summary>
        /// <param name="classification">Classification Name</param>
        /// <param name="lineNumber">A line number</param>
        /// <param name="calculator">DAMBT tool that is responsible in calculating the PROBABILITY</param>
        /// <param name="maxProbability">Maximum Probability</param>
        private static bool IsClassificationHighestProbability(string classification, int lineNumber, LineProbabilityCalculation calculator, int? maxProbability)
        {
            int? lineProbability = calculator.GetLineProbability(lineNumber, classification);

            // Comparison with nullable ints is false when either side is null, so a null
            // probability on either side counts as highest.
            if (maxProbability > lineProbability)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// load common resources needed for the process
        /// </summary>
        private void LoadCommonResources()
        {
            _gazetteerClassifications = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                                            {
                                                "DependentLocality",
                                                "Locality",
                                                "Province",
                                                "DoubleDependentLocality"
                                            };
        }

        private void AssessAmbiguousClassifiedLines(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            _logHelper.AppendLine("Line Classification Quality Assessment on Ambiguous Line:");

            // assess every line, except for unclassified lines
            foreach (LineClassificationNode lineNode in workInProgress.GetLineProbabilityMatrix())
            {
                // Gazetteer classifications and Unclassified are left out of the ambiguity check;
                // only other classified lines are scored.
                if (lineNode.IsClassified && !lineNode.Classification.Equals("Unclassified", StringComparison.OrdinalIgnoreCase) &&
                    !_gazetteerClassifications.Contains(lineNode.Classification))
                {
                    // SPM : Assessment:  Derive a score for how well each line is matched to in the Probability Matrix :: Never used in Multiline Standardization
                    int lineNumber = Convert.ToInt32(lineNode.LineNumber, CultureInfo.InvariantCulture);
                    var workInProgressProbabilities = new Dictionary<string, int?>();

                    // A new calculator is created for each assessed line.
                    var probabilityCalculator = new LineProbabilityCalculation(workInProgress, configuration);

                    _logHelper.AppendTaskHeader(string.Format(CultureInfo.InvariantCulture, "[ Line {0} probability breakdown ]", lineNumber));

                    // go through each classifications in the configuration
                    // to get the highest probability
                    foreach (var config in configuration.LineClassifications.Values)
                    {
                        // Names must be unique across the configured classifications; a duplicate
                        // name makes Dictionary.Add throw.
                        int? classificationProbability =
                            probabilityCalculator.GetLineProbability(lineNumber, config.Name);

                        // add to list of line probabilities
                        workInProgressProbabilities.Add(config.Name, classificationProbability);

                        _logHelper.AppendLineFormat(" {0} Probability: {1}", config.Name, classificationProbability);
                    }

                    // the highest probability
                    int? maxProbability = workInProgressProbabilities.Values.Max();
                    if (maxProbability != null)
                    {
                        _logHelper.AppendLineFormat(" Highest Probability: {0}", maxProbability.Value);
                    }

                    // The largest value strictly below the maximum, so a tie for first place is
                    // not treated as second. With 80, 80, 45 this gives 45; when every value
                    // equals the maximum it is null.
                    int? secondHighestProbability =
                        workInProgressProbabilities
                            .ToList()
                            .OrderByDescending(e => e.Value)
                            .Where(e => e.Value < maxProbability)
                            .Select(e => e.Value)
                            .FirstOrDefault();

                    if (secondHighestProbability != null)
                    {
                        _logHelper.AppendLineFormat(" Second highest Probability: {0}", secondHighestProbability.Value);
                    }

                    _logHelper.AppendLineFormat(" Line classification: {0}", lineNode.Classification);

                    // check is the predicted classification type has the highest probability
                    // and assess the differences in probability
                    // or check if probability is very low or so
                    if ((!IsClassificationHighestProbability(lineNode.Classification, lineNumber, probabilityCalculator, maxProbability) ||
                         (secondHighestProbability > 30 && maxProbability - secondHighestProbability < 30)) || (maxProbability <= 20))
                    {
                        // bad classification, break out of the loop
                        AddEvent(Event.AmbiguousLineClassification, nonContextResource, transactionInput, workInProgress);
                        _logHelper.AppendEventNumber(Event.AmbiguousLineClassification);
                        // One ambiguous line is enough; the event is raised at most once and the
                        // remaining lines are not assessed.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Identifies if a classification has been mislabelled as Unclassified.
        /// </summary>
        /// <param name="nonContextResource">An instance of the non context resource</param>
        /// <param name="transactionInput">The transaction inpur</param>
        /// <param name="workInProgress">The work in progress data - which in this case contains the line probability matrix</param>
        private void AssessUnclassifiedLines(INonContextResource nonContextResource, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            _logHelper.AppendTaskHeader("Assessing Any Unclassified Lines");

            // Counts only lines explicitly classified as Unclassified, not lines still without a
            // classification.
            if (workInProgress.GetLineProbabilityMatrix()
                .Where(line => line.IsClassified)
                .Any(node => node.Classification.Equals("Unclassified", StringComparison.OrdinalIgnoreCase)))
            {
                _logHelper.AppendLine("Unclassified Lines Found.");

                AddEvent(Event.NotAllLinesCouldBeClassified, nonContextResource, transactionInput, workInProgress);
                _logHelper.AppendEventNumber(Event.NotAllLinesCouldBeClassified);
            }
            else
            {
                _logHelper.AppendLine("No Unclassified Lines Found.");
            }
        }

        /// <summary>
        /// Checks for existence of Name, Premise and Street and Locality
        /// </summary>
        /// <param name="nonContextResource">An instance of the non context resource</param>
        /// <param name="transactionInput">The transaction inpur</param>
        /// <param name="workInProgress">The work in progress data - which in this case contains the line probability matrix</param>
        private void AssessMissingClassifications(INonContextResource nonContextResource, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            // Each missing group raises its own event, so up to three events can come from one
            // transaction.
            _logHelper.AppendTaskHeader("Assessing Missing Elements");

            // all classified lines except for unclassified lines
            var validLines =
                workInProgress
                    .GetLineProbabilityMatrix()
                    .Where(line => line.IsClassified && !line.Classification.Equals("Unclassified", StringComparison.OrdinalIgnoreCase));

            // check for classifications in nodes
            if (!validLines.Any(node => node.Classification.Equals("Name", StringComparison.OrdinalIgnoreCase)))
            {
                _logHelper.AppendLine("Name lines not found.");

                AddEvent(Event.UnableToLocateNameInformation, nonContextResource, transactionInput, workInProgress);
                _logHelper.AppendEventNumber(Event.UnableToLocateNameInformation);
            }
            else
            {
                _logHelper.AppendLine("Name lines found.");
            }

            // premise and street
            if (!validLines.Any(node => node.Classification.Equals("PremiseAndStreet", StringComparison.OrdinalIgnoreCase)))
            {
                _logHelper.AppendLine("Premise and Street lines not found.");

                AddEvent(Event.UnableToLocatePremiseAndStreetInformation, nonContextResource, transactionInput, workInProgress);
                _logHelper.AppendEventNumber(Event.UnableToLocatePremiseAndStreetInformation);
            }
            else
            {
                _logHelper.AppendLine("Premise and Street lines found.");
            }

            bool doesLocalityExists = false;
            // Any of the four gazetteer classifications counts as locality information.
            foreach (LineClassificationNode node in validLines)
            {
                if (_gazetteerClassifications.Contains(node.Classification))
                {
                    doesLocalityExists = true;

                    _logHelper.AppendLineFormat("Locality ({0}) lines found.", node.Classification);

                    break;
                }
            }

            if (!doesLocalityExists)
            {
                //// locality not found so display event
                _logHelper.AppendLine("Locality lines not found.");

                AddEvent(Event.UnableToLocateLocalityInformation, nonContextResource, transactionInput, workInProgress);
                _logHelper.AppendEventNumber(Event.UnableToLocateLocalityInformation);
            }
        }

        /// <summary>
        /// Finds user knowledge where the assignment overrides the user hint or suggestions
        /// </summary>
        /// <param name="nonContextResource">An instance of the non context resource</param>
        /// <param name="transactionInput">The transaction inpur</param>
        /// <param name="workInProgress">The work in progress data - which in this case contains the line probability matrix</param>
        private void AssessOverridenUserKnowledge(INonContextResource nonContextResource, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            _logHelper.AppendTaskHeader("Assessing Any Overriden User Knowledge Lines");

            var allNodes = workInProgress.GetLineProbabilityMatrix();

            // A set, so a node found by both loops is counted once.
            var conflictedNodes = new HashSet<LineClassificationNode>();

            // find all lines where the final classification differs from the user influence
            // classification
            foreach (var node in allNodes)
            {
                string classification = node.Classification;
                string userInfluenceClassification = node.UserInfluenceClassification;

                // need not to check with empty or unclassified ones
                if (!string.IsNullOrEmpty(userInfluenceClassification) &&
                    !string.IsNullOrEmpty(classification) &&
                    !classification.Equals("Unclassified", StringComparison.OrdinalIgnoreCase) &&
                    !classification.Equals(userInfluenceClassification))
                {
                    conflictedNodes.Add(node);
                }
            }

            // in the case of a classification that could not be determined
            // we need to go through the isolated tokens and see if any of them
            // are AllClassification.Unclassified with a user influence class of sort
            foreach (var isoNode in workInProgress.IsolatedTokenLines)
            {
                // Isolated token lines are keyed by the token's classification; only lines left
                // unclassified but carrying a user hint are compared against that key.
                var node = isoNode.Value;
                string tokenClassification = isoNode.Key;

                // skip classified lines
                if (!node.IsClassified && !string.IsNullOrEmpty(node.UserInfluenceClassification))
                {
                    if (!tokenClassification.Equals(node.UserInfluenceClassification))
                    {
                        conflictedNodes.Add(isoNode.Value);
                    }
                }
            }

            if (conflictedNodes.Count < 1)
            {
                _logHelper.AppendLine("No line classification that overriden User Knowledge found.");

                return;
            }

            // if there are hints, add the event
            if (conflictedNodes.Any(line => line.UserInfluenceType == UserInfluenceType.Hinted))
            {
                AddEvent(Event.FinalClassificationDifferentFromUserHinted, nonContextResource, transactionInput, workInProgress);
                _logHelper.AppendEventNumber(Event.FinalClassificationDifferentFromUserHinted);
            }

            // if there are suggestions, add the event
            if (conflictedNodes.Any(line => line.UserInfluenceType == UserInfluenceType.Suggested))
            {
                AddEvent(Event.FinalClassificationDifferentFromUserSuggested, nonContextResource, transactionInput, workInProgress);
                _logHelper.AppendEventNumber(Event.FinalClassificationDifferentFromUserSuggested);
            }
        }
    }
}
