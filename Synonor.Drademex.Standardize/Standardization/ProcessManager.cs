/*
 * Runs one standardization transaction as three ordered pipelines of ProcessBase steps, each
 * taking the work-in-progress state and returning the state for the next step. The initial and
 * country-spotting pipelines run under the global configuration. The spotted country's ISO3 code
 * then picks the effective configuration for the main standardize pipeline. The country config and
 * licence checks only add events and never stop the run. The final state is copied into a
 * StandardizeResult: spotted country, isolated tokens, line classifications, events, derived
 * gazetteer lines and atomic components, in that order.
 */
namespace Synonor.Drademex.Standardize.Standardization
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Synonor.Drademex.Standardize.Model;
    using Synonor.Drademex.Standardize.Normalization;
    using log4net;

    /// <summary>
    /// Executes the standardization process.
    /// </summary>
    internal class ProcessManager : IProcessManager
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(ProcessManager));

        /// <summary>
        /// Processes the standardization.
        /// </summary>
        /// <param name="transaction">The transaction.</param>
        /// <param name="transactionInput">The transactionInput.</param>
        /// <returns>The standardize result.</returns>
        public override StandardizeResult ProcessStandardization(StandardizeTransaction transaction, IStandardizeTransactionInput transactionInput)
        {
            // Each call builds new process lists, so process instances are never shared between
            // transactions, and the order inside each list is the order in which the steps run.
            var initialProcess = this.BindInitialProcess();
            var standardizeProcess = this.BindStandardizeProcess();
            var spotCountryProcess = this.BindSpotCountryProcess();

            // The global configuration drives the first two pipelines because the country, and
            // with it the country-specific configuration, is only known after the spot country
            // steps.
            GlobalConfiguration globalConfiguration = transaction.GetGlobalConfiguration();
            NonContextResource nonContextResource = transaction.GetNonContextResource();
            // The starting state holds only the configured classification names and the raw input
            // lines; later steps add tokens, events and the country to it.
            IStandardizeWorkInProgress workInProgress = PrepareDataForProcess(globalConfiguration, transactionInput);

            // A step may return a different work-in-progress instance, so the variable is
            // reassigned and each step sees the output of the one before it.
            foreach (ProcessBase item in initialProcess)
            {
                workInProgress = item.Execute(nonContextResource, globalConfiguration, transactionInput, workInProgress);
            }

            // These steps run on the output of the initial pipeline, and the country is read from
            // the work in progress only after the whole list has run.
            foreach (ProcessBase item in spotCountryProcess)
            {
                workInProgress = item.Execute(nonContextResource, globalConfiguration, transactionInput, workInProgress);
            }

            // When no country was spotted the code is the empty string, which skips the config and
            // licence checks below but is still passed to GetEffectiveConfiguration.
            string countryIsoCode = workInProgress.CountrySpotted == null ? string.Empty : workInProgress.CountrySpotted.Iso3;

            // These checks only record events on the work in progress, so an unsupported or
            // unlicensed country still goes through the full standardize pipeline.
            if (!string.IsNullOrEmpty(countryIsoCode))
            {
                // Validate Config and License
                bool isCountryConfigAvailable = transaction.IsCountryConfigAvailable(countryIsoCode);
                bool isLicenseAvailable = transaction.IsLicenseAvailable(countryIsoCode);
                // When either check fails, a second, generic event is raised on top of the
                // specific ones, so a missing config and a missing licence still give only one
                // NotAllLinesCouldBeClassified.
                bool isEventRaised = !isCountryConfigAvailable || !isLicenseAvailable;

                if (!isCountryConfigAvailable)
                {
                    RaiseEvent(nonContextResource, workInProgress, transactionInput, (uint)Event.CountryNotSupportedByConfig, this);
                }

                if (!isLicenseAvailable)
                {
                    RaiseEvent(nonContextResource, workInProgress, transactionInput, (uint)Event.CountryNotSupportedByLicense, this);
                }

                if (isEventRaised)
                {
                    RaiseEvent(nonContextResource, workInProgress, transactionInput, (uint)Event.NotAllLinesCouldBeClassified, this);
                }
            }

            // Called for every transaction, including an empty or unsupported country code; which
            // configuration comes back for those cases is decided by the transaction.
            var configuration = transaction.GetEffectiveConfiguration(countryIsoCode);
            
            // Unlike the first two pipelines, these steps receive the effective configuration
            // instead of the global one.
            foreach (ProcessBase item in standardizeProcess)
            {
                workInProgress = item.Execute(nonContextResource, configuration, transactionInput, workInProgress);
            }

            // Everything the pipelines produced lives in workInProgress; the result is built from
            // it in one pass.
            StandardizeResult result = PrepareStandardizeResult(workInProgress, nonContextResource);

            return result;
        }

        /// <summary>
        /// Binds the initial process for standardization.
        /// </summary>
        /// <returns>The collection of process based.</returns>
        public override IEnumerable<ProcessBase> BindInitialProcess()
        {
            // Classification runs before transformation because ProcessStandardization executes
            // the list in order.
            return new List<ProcessBase> {
                new InitialClassificationProcess(),
                new InitialTransformationProcess()
            };
        }

        /// <summary>
        /// Binds the Spot Country Process for standardzation.
        /// </summary>
        /// <returns>The collection of process based.</returns>
        public override IEnumerable<ProcessBase> BindSpotCountryProcess()
        {
            // InitialLineContextProcess also appears at the start of the standardize list; each
            // list creates its own instance of it.
            return new List<ProcessBase> {
                new InitialLineContextProcess(),
                new UserKnowledgeProcess(),
                new CountryTokenizationProcess(),
                new SetCountryProcess(),
                new IsolateCountryProcess()
            };
        }

        /// <summary>
        /// Binds the standardize process.
        /// </summary>
        /// <returns>The list of process.</returns>
        public override IEnumerable<ProcessBase> BindStandardizeProcess()
        {
            // Fourteen steps, executed in list order after the country and effective configuration
            // are known, with quality assessment last.
            return new List<ProcessBase> {
                new EventLookupProcess(),
                new InitialLineContextProcess(),
                new PostcodeTokenizationProcess(),
                new IsolatePostcodeProcess(),
                new TokenizationProcess(),
                new GenericLineManipulationProcess(),
                new TokenContextRuleSetProcess(),
                new GazetteerProcess(),
                new NameTransformationProcess(),
                new OrganisationTransformationProcess(),
                new PremiseAndStreetTransformationProcess(),
                new DateTransformationProcess(),
                new FinalizeTransformationProcess(),
                new QualityAssessmentProcess()
            };
        }

        /// <summary>
        /// Raises the event.
        /// </summary>
        /// <param name="nonContextResource">The non context resource.</param>
        /// <param name="workInProgress">The work in progress.</param>
        /// <param name="transactionInput">The transaction input.</param>
        /// <param name="eventToRaise">The event to raise.</param>
        /// <param name="raiser">The raiser.</param>
        private static void RaiseEvent(INonContextResource nonContextResource, IStandardizeWorkInProgress workInProgress, IStandardizeTransactionInput transactionInput, uint eventToRaise, object raiser)
        {
            // An unknown event ID is logged and ignored instead of throwing, so a missing event
            // definition does not abort the transaction.
            if (!nonContextResource.EventDefinitions.ContainsKey(eventToRaise))
            {
                _log.Warn($"Application trying to raise an event that does not exists! ID: {eventToRaise}");
                return;
            }

            DescriptiveEvent standardEvent = nonContextResource.EventDefinitions[eventToRaise];
            // The event takes its name, type number and severity from the definition and carries
            // the transaction input, and it is stored against the raiser; PrepareStandardizeResult
            // later reads the event list keyed by Type.
            workInProgress.AddEvent(raiser, new StandardizeEvent { Name = standardEvent.Description, TypeId = (int)standardEvent.Number, TransactionInput = transactionInput, Severity = standardEvent.Severity });
        }

        private static StandardizeResult PrepareStandardizeResult(IStandardizeWorkInProgress workInProgress, INonContextResource nonContextResource)
        {
            // The normalization process receives every known event definition, not only the ones
            // raised in this transaction.
            var result = new StandardizeResult(new NormalizationProcess(nonContextResource.EventDefinitions.Values));

            // Spot Country
            if (workInProgress.CountrySpotted != null)
            {
                // With no spotted country, result.Country is left as the StandardizeResult
                // constructor set it.
                result.Country = workInProgress.CountrySpotted;
            }

            // Add classification
            foreach (Token isolatedToken in workInProgress.IsolatedTokens)
            {
                var item = new TransformationValue(isolatedToken.Name, isolatedToken.NormalizationProperty);
                result.InsertClassification(
                        isolatedToken.Name,
                        new List<TransformationValue> { item });
            }

            // Add lines
            foreach (LineClassificationNode lineTokenDictionary in workInProgress.GetLineProbabilityMatrix())
            {
                // Blank lines are skipped here, and lines with an empty classification are dropped
                // by the check below without being logged.
                if (string.IsNullOrWhiteSpace(lineTokenDictionary.LineContent))
                {
                    _log.Debug("Skip line because empty or whitespace.");
                    continue;
                }

                var classificationName = lineTokenDictionary.Classification;
                if (!string.IsNullOrEmpty(classificationName))
                {
                    // A gazetteer best-fit token takes priority over transformation tokens; only
                    // when there is no gazetteer match are the tokens used, and with neither the
                    // line content is inserted on its own.
                    var matchedToken = lineTokenDictionary.GetGazetteerBestFitToken(classificationName);
                    var tokens = lineTokenDictionary.GetTransformationTokens(classificationName);
                    if (matchedToken != null)
                    {
                        var transformationValues = new List<TransformationValue>();
                        // The gazetteer token's name is passed both as the value name and as the
                        // last argument, with the partial flag false, so the line is represented
                        // by that one value.
                        transformationValues.Add(new TransformationValue(
                            matchedToken.Name,
                            matchedToken.NormalizationProperty,
                            false,
                            matchedToken.Name));

                        result.InsertClassification(
                            classificationName,
                            lineTokenDictionary.LineContent,
                            transformationValues);
                    }
                    else if (tokens.Count() > 0)
                    {
                        // The tokens become values in their original order, with word fragments
                        // flagged as partial by GetTransformValues.
                        List<TransformationValue> transformationValues = GetTransformValues(tokens);

                        result.InsertClassification(
                        classificationName,
                        lineTokenDictionary.LineContent,
                        transformationValues);
                    }
                    else
                    {
                        result.InsertClassification(lineTokenDictionary.Classification, lineTokenDictionary.LineContent);
                    }

                    _log.DebugFormat("Set line to {0}: {1}", classificationName, lineTokenDictionary.LineContent);
                }
            }

            // Add events
            ReadOnlyCollection<KeyValuePair<Type, StandardizeEvent>> eventList = workInProgress.GetEventList();
            // Every event is added to the result before any debug grouping, so logging never
            // changes what is returned.
            result.InsertEvents(eventList.Select(e => e.Value));
            if (_log.IsDebugEnabled)
            {

                var sb = new StringBuilder(Environment.NewLine);
                // Events are grouped by raiser type for the log; for example, two events with
                // TypeId 3 and 8 from the same raiser give one line ending "raise events 3,8".
                foreach (var raiserEvents in eventList.GroupBy(e => e.Key))
                {
                    var events = string.Join(",", raiserEvents.Select(e => e.Value.TypeId.ToString(CultureInfo.InvariantCulture)));
                    var raiser = raiserEvents != null ? raiserEvents.Key.Name : "Null";
                    sb.AppendFormat("{0} raise events {1}", raiser, events);
                    sb.AppendLine();
                }

                _log.Debug(sb.ToString());
            }

            // Runs after the event list is read, because derived gazetteer lines are left out when
            // certain events were raised.
            AddDeriveGazetteers(workInProgress, result, eventList);
            AddAtomicComponents(workInProgress, result);
            return result;
        }

        private static void AddDeriveGazetteers(IStandardizeWorkInProgress workInProgress, StandardizeResult result, ReadOnlyCollection<KeyValuePair<Type, StandardizeEvent>> eventList)
        {
            var events = eventList.Select(e => e.Value.TypeId);
            // The set intersection of raised event type IDs with the unsupported list decides the
            // outcome; for example, events {2, 5} against a list containing 5 give count 1, so no
            // derived lines are added at all.
            var includeGazetteers = NormalizationHelper.GazetteerDerivationUnsupportedEvents.Intersect(events).Count().Equals(0);
            if (!includeGazetteers)
            {
                return;
            }

            foreach (KeyValuePair<LineClassificationNode, NormalizationProperty> derivedLine in workInProgress.DerivedGazetteerLines)
            {
                var classificationName = derivedLine.Key.Classification;
                // The classification name is both the value name and the last argument, and the
                // normalization property comes from the derived line itself.
                var transformationValue = new TransformationValue(classificationName, derivedLine.Value, false, classificationName);
                // Should not normalize postcode. Postcode requires empty space between outcode and incode.
                transformationValue.ShouldNormalize = !classificationName.Equals("Postcode");
                // Derived lines go through InsertDerivedClassification, kept apart from the line
                // classifications added in PrepareStandardizeResult.
                result.InsertDerivedClassification(classificationName, new[] { transformationValue });

                if (_log.IsDebugEnabled)
                {
                    _log.Debug("Add derived line to " + classificationName + ": " + derivedLine.Key.LineContent);
                }
            }
        }

        private static void AddAtomicComponents(IStandardizeWorkInProgress workInProgress, StandardizeResult result)
        {
            // All atomic components are inserted first; the loops below only add extra components
            // extracted from them.
            ReadOnlyCollection<ClassifiedLineItem> classifiedLineItems = workInProgress.GetAtomicComponentList();
            result.InsertAtomicComponents(classifiedLineItems);
            // Every item is tried for every gender classification name; with two names and three
            // items, ExtractElement runs six times, and each non-null result becomes one more
            // component.
            foreach (var genderLineName in NormalizationHelper.GenderDerivationClassifications)
            {
                IEnumerable<ClassifiedLineItem> tokensUnderGender = classifiedLineItems;

                foreach (ClassifiedLineItem genderLineItems in tokensUnderGender)
                {
                    ClassifiedLineItem derivedElement = genderLineItems.ExtractElement(genderLineName);

                    if (derivedElement != null)
                    {
                        result.InsertAtomicComponent(derivedElement);

                        if (_log.IsDebugEnabled)
                        {
                            _log.Debug("Add derived gender line to " + derivedElement.Name + "[" + genderLineItems.Value + "]: " + derivedElement.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prepare what required by the process.
        /// </summary>
        /// <param name="configuration">The standardisation configuration.</param>
        /// <param name="transactionInput">The transactionInput.</param>
        /// <returns>Tokenized standardise input.</returns>
        private static StandardizeWorkInProgress PrepareDataForProcess(IConfiguration configuration, IStandardizeTransactionInput transactionInput)
        {
            // Only the classification names reach the work in progress; sub-classification keys
            // take the form "Name.Sub", so classification "A" with sub-classification "B" gives
            // "A.B".
            var classifications = configuration.LineClassifications.Values.ToList();
            var classificationNames = new List<string>();
            var subClassificationKeys = new List<string>();
            foreach (LineClassification basedClassification in classifications)
            {
                string classificationKey = basedClassification.Name;
                classificationNames.Add(classificationKey);

                foreach (LineSubClassification fromLine in basedClassification.LineSubClassification)
                {
                    var key = new StringBuilder(classificationKey);
                    key.AppendFormat(".{0}", fromLine.Name);
                    subClassificationKeys.Add(key.ToString());
                }
            }

            // The input lines go into the work in progress as given, with no trimming or filtering
            // at this stage.
            return new StandardizeWorkInProgress(classificationNames, transactionInput.Lines);
        }

        /// <summary>
        /// Converts tokens to values in order, marking a token as partial when it continues the
        /// same word as the token just before it.
        /// </summary>
        private static List<TransformationValue> GetTransformValues(IEnumerable<Token> tokens)
        {
            var transformationValues = new List<TransformationValue>();
            for (int i = 0; i < tokens.Count(); i++)
            {
                Token currentToken = tokens.ElementAt(i);

                // The first token has no predecessor, so it is never marked partial.
                if (i > 0)
                {
                    Token previousToken = tokens.ElementAt(i - 1);

                    // Current must have the Middle or End flag, previous must equal exactly Start
                    // or Middle, and both must span the same word positions; a word split into
                    // Start, Middle, End gives flags false, true, true.
                    if ((currentToken.PartialTokenPosition.HasFlag(TokenPosition.Middle) || currentToken.PartialTokenPosition.HasFlag(TokenPosition.End)) &&
                        (previousToken.PartialTokenPosition.Equals(TokenPosition.Start) || previousToken.PartialTokenPosition.Equals(TokenPosition.Middle)) &&
                        (previousToken.WordPosition == currentToken.WordPosition && previousToken.WordEndPosition == currentToken.WordEndPosition))
                    {
                        var tempValue =
                                    new TransformationValue(
                                        currentToken.Name,
                                        currentToken.NormalizationProperty,
                                        true,
                                        currentToken.AssignedAtomicComponent);

                        transformationValues.Add(tempValue);
                        continue;
                    }
                }

                // Any token that does not continue the previous token's word, including a lone
                // whole-word token, is added with the partial flag false.
                var transformationValue =
                            new TransformationValue(
                                currentToken.Name,
                                currentToken.NormalizationProperty,
                                false,
                                currentToken.AssignedAtomicComponent);

                transformationValues.Add(transformationValue);
            }

            return transformationValues;
        }
    }
}
