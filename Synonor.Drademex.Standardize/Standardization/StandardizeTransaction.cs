using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Synonor.Drademex.Standardize.Model;

namespace Synonor.Drademex.Standardize.Standardization
{
    /// <summary>
    /// Standardize transaction object
    /// </summary>
    public class StandardizeTransaction
    {
        /// <summary>
        /// Inclusive upper bound for InfluenceIso3166; 999 means full influence on the supplied
        /// country.
        /// </summary>
        private const int MAX_INFLUENCE_DEFAULT_COUNTRY = 999;

        /// <summary>
        /// Inclusive lower bound for InfluenceIso3166; 0 means the supplied country has no
        /// influence.
        /// </summary>
        private const int MIN_INFLUENCE_DEFAULT_COUNTRY = 0;

        private ILog _log = LogManager.GetLogger(typeof(StandardizeTransaction));

        private StandardizeSession _session;

        private IStandardizeTransactionInput _userInput;

        private IProcessManager _processManager;

        /// <summary>
        /// Store most important event caught in transaction
        /// </summary>
        private List<Event> _eventList;

        /// <summary>
        /// Every transaction is bound to one session and gets its own input holder and event list,
        /// so events raised here never leak into another transaction.
        /// </summary>
        internal StandardizeTransaction(StandardizeSession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            _session = session;
            StandardizeSessionParameter sessionParam = new StandardizeSessionParameter(session);
            _userInput = new StandardizeTransactionInput(sessionParam);
            _eventList = new List<Event>();
        }

        /// <summary>
        /// A null process manager is ignored here; Process then creates a ProcessManager on first
        /// use.
        /// </summary>
        internal StandardizeTransaction(StandardizeSession session, IProcessManager processManager) :
            this(session)
        {
            if (processManager != null)
            {
                _processManager = processManager;
            }
        }

        /// <summary>
        /// Add a line to be standardized
        /// </summary>
        /// <param name="lineContent">content of the line</param>
        /// <param name="classification">classification for this line</param>
        /// <param name="influenceType">user influence type apply for this line</param>
        /// <returns>return number of explicit classified lines</returns>
        public int AddLine(string lineContent, string classification, UserInfluenceType influenceType)
        {
            // Blank or whitespace-only content is ignored and returns 0, not the current
            // explicit-line count.
            _log.DebugFormat("AddLine: Classification={0}, Value={1}, InfluenceType={2}", classification, lineContent, influenceType);
            if (string.IsNullOrWhiteSpace(lineContent))
            {
                return 0;
            }

            string validClassification = string.Empty;
            // An empty classification is accepted as an unclassified line with an empty name; any
            // other value must match a configured line classification, ignoring case, and is
            // stored in its configured casing.
            if (string.IsNullOrEmpty(classification) || TryGetValidUserKnowledgeClassification(classification, out validClassification))
            {
                StandardizeInputLine uiLine = new StandardizeInputLine()
                {
                    Name = validClassification,
                    Value = lineContent.Trim(),
                    InfluenceType = influenceType,
                    IsExplicitClassification = false
                };

                // Going past the ten-unclassified-line limit does not throw to the caller; the
                // line is dropped and a UserDataHasExceedTenLines event is recorded instead.
                try
                {
                    _userInput.AddLine(uiLine);
                }
                catch (StandardizeException)
                {
                    _eventList.Add(Event.UserDataHasExceedTenLines);
                }

                // Lines added here are never explicit, so this count only changes through
                // TransformLine.
                return _userInput.Lines.Count(line => line.IsExplicitClassification);
            }

            // Reached only when a non-empty classification is not among the configured line
            // classifications.
            throw new ArgumentException("Invalid classification:" + classification, nameof(classification));
        }

        /// <summary>
        /// Add a line to be standardized
        /// </summary>
        /// <param name="lineContent">content of the line</param>
        /// <param name="classification">classification for this line</param>
        /// <returns>return number of explicit classified lines</returns>
        public int AddLine(string lineContent, string classification)
        {
            return AddLine(lineContent, classification, UserInfluenceType.Hinted);
        }

        /// <summary>
        /// Add a line to be standardized
        /// </summary>
        /// <param name="lineContent">content of the line</param>
        /// <returns>return number of explicit classified lines</returns>
        public int AddLine(string lineContent)
        {
            return AddLine(lineContent, string.Empty, UserInfluenceType.Hinted);
        }

        /// <summary>
        /// Add a line to be transformed
        /// <para>
        /// If no transformation classification is found for this line, a StandardizeException is raised.
        /// </para>
        /// </summary>
        /// <param name="lineContent">content of the line</param>
        /// <param name="classification">transform name</param>
        public void TransformLine(string lineContent, string classification)
        {
            _log.DebugFormat("TransformLine: Classification={0}, Value={1}", classification, lineContent);

            if (string.IsNullOrWhiteSpace(lineContent))
            {
                throw new ArgumentException("Invalid line content:" + lineContent, nameof(lineContent));
            }

            if (string.IsNullOrWhiteSpace(classification))
            {
                throw new ArgumentException("Invalid classification:" + classification, nameof(classification));
            }

            string validClassification = string.Empty;
            // A name that is also a line classification is rejected here even if a transformation
            // rule shares it, so transform lines never take a user-knowledge classification.
            if (!TryGetValidTransformationClassification(classification, out validClassification))
            {
                throw new StandardizeException("Classification (" + classification + ") not supported.");
            }

            StandardizeInputLine uiLine = new StandardizeInputLine()
            {
                Name = validClassification,
                Value = lineContent.Trim(),
                InfluenceType = UserInfluenceType.Hinted,
                IsExplicitClassification = true
            };

            // Explicit lines are never limited by AddLine of the input, so this catch is not
            // reached by the line-count rule.
            try
            {
                _userInput.AddLine(uiLine);
            }
            catch (StandardizeException)
            {
            }
        }

        /// <summary>
        /// Set the weight of a known default account country
        /// </summary>
        /// <param name="countryCode">ISO 3166 country code</param>
        /// <param name="probability">value between 0 and 999 to indicate the probability there are for this countrythe source is in. The higher the value, the bigger the influence it has.
        /// value = 0 for no influence, value = 999 for 100% influence/surety</param>
        /// <param name="countryFormat">input is in which of the ISO3166 code</param>
        public void InfluenceIso3166(string countryCode, int probability, CountryInputFormat countryFormat)
        {
            // The country is looked up before the range check, but a bad probability throws before
            // a missing country is reported.
            CountryDetail foundCountry
                     = _session.GetCountryByDifferentFormat(countryCode, countryFormat);

            // Out-of-range probability throws, while an unknown country only logs and raises an
            // event, so the two inputs fail differently.
            if (probability < MIN_INFLUENCE_DEFAULT_COUNTRY || probability > MAX_INFLUENCE_DEFAULT_COUNTRY)
            {
                throw new StandardizeException(string.Format(
                        CultureInfo.InvariantCulture, "Country influence should be from {0} to {1}",
                                                     MIN_INFLUENCE_DEFAULT_COUNTRY, MAX_INFLUENCE_DEFAULT_COUNTRY));
            }

            if (foundCountry == null)
            {
                _log.Warn("Country not supported: " + countryCode);
                _eventList.Add(Event.InvalidSuppliedIsoCountrySpottingUsed);
                return;
            }

            // The last call to InfluenceIso3166 or SetIso3166 wins, since both overwrite the same
            // default-country fields.
            _userInput.SetISO3166(foundCountry, probability, false);
        }

        /// <summary>
        /// Forces a country from supplied account record, given as an ISO 3166 alpha-3 code.
        /// </summary>
        /// <param name="countryCode">ISO 3166 country code</param>
        public void SetIso3166(string countryCode)
        {
            SetIso3166(countryCode, CountryInputFormat.Iso3);
        }

        /// <summary>
        /// Forces a country from supplied account record.
        /// </summary>
        /// <param name="countryCode">ISO 3166 country code</param>
        /// <param name="countryFormat">input is in which of the ISO3166 code</param>
        public void SetIso3166(string countryCode, CountryInputFormat countryFormat)
        {
            CountryDetail foundCountry
                     = _session.GetCountryByDifferentFormat(countryCode, countryFormat);

            if (foundCountry == null)
            {
                _log.Warn("Country not supported: " + countryCode);
                _eventList.Add(Event.InvalidSuppliedIsoCountrySpottingUsed);
                return;
            }

            // A forced country is stored with probability 0; the force flag, not the weight,
            // carries its effect.
            _userInput.SetISO3166(foundCountry, 0, true);
        }

        /// <summary>
        /// Process standardization, and return the result
        /// </summary>
        /// <returns><c>IStandardizeResult</c> object holding the result of standardization</returns>
        public IStandardizeResult Process()
        {
            _log.Debug("Start Process Standardization");
            if (_processManager == null)
            {
                _processManager = new ProcessManager();
            }

            StandardizeResult result;
            // With no lines the process manager is never called and an empty result only carries
            // the EmptyTransaction event.
            if (_userInput.Lines.Count() < 1)//no user data
            {
                _eventList.Add(Event.EmptyTransaction);
                result = new StandardizeResult();
            }
            else
            {
                result = _processManager.ProcessStandardization(this, _userInput);
            }

            // Events gathered during input are turned into descriptive events after processing, so
            // they are added to the result after the processing events.
            foreach (Event eventToProcess in _eventList)
            {
                // An unknown event ID is only logged and then skipped, so it is not added to the
                // result.
                if (!_session.EngineContext.DescriptiveEventGroup.DescriptiveEvents.ContainsKey((uint)eventToProcess))
                {
                    _log.Warn("Application trying to raise an event that does not exists! ID: " + (uint)eventToProcess);
                    continue;
                }
                var descriptiveEvent = _session.EngineContext.DescriptiveEventGroup.DescriptiveEvents[(uint)eventToProcess];
                var standEvent = new StandardizeEvent
                {
                    TransactionInput = _userInput,
                    Name = descriptiveEvent.Description,
                    TypeId = (int)descriptiveEvent.Number,
                    Severity = descriptiveEvent.Severity
                };
                result.InsertEvent(standEvent);
            }

            // The session gets the final event list, including events inserted just above.
            _session.AddMultipleEvents(result.EventList, result.ClassifiedLines);
            return result;
        }

        internal bool IsLicenseAvailable(string countryCode)
        {
            return _session.IsLicenseAvailable(countryCode);
        }

        internal bool IsCountryConfigAvailable(string countryCode)
        {
            return _session.IsCountryConfigAvailable(countryCode);
        }

        internal EffectiveConfiguration GetEffectiveConfiguration(string countryCode)
        {
            return _session.LoadCountryConfigSet(countryCode);
        }

        internal GlobalConfiguration GetGlobalConfiguration()
        {
            return _session.EngineContext.GlobalConfiguration;
        }

        internal NonContextResource GetNonContextResource()
        {
            IContext context = _session.EngineContext;

            var uKDs = context.UserKnowledge.UserKnowledgeDefinitions.Values.ToList();
            var countries = context.CountryDetailList;
            var events = context.DescriptiveEventGroup.DescriptiveEvents;

            return new NonContextResource(uKDs, countries, events, _session.ClassificationRules,
                _session.TransformationRules, _session.DateTransformationRules);
        }

        /// <summary>
        /// Matching ignores case; the out value is the configured name so later lookups can use
        /// exact casing.
        /// </summary>
        private bool TryGetValidUserKnowledgeClassification(string classificationToVerify, out string classificationInExactCase)
        {
            var resolvedClassification = _session.EngineContext.GlobalConfiguration.LineClassifications.Values
                .FirstOrDefault(rule => rule.Name.Equals(classificationToVerify, StringComparison.OrdinalIgnoreCase));

            if (resolvedClassification == null)
            {
                classificationInExactCase = string.Empty;
                return false;
            }

            classificationInExactCase = resolvedClassification.Name;
            return true;
        }

        /// <summary>
        /// Order of checks: user-knowledge names are refused first, then date rules are tried
        /// before regex transformation rules, so a name in both uses the date rule's casing.
        /// </summary>
        private bool TryGetValidTransformationClassification(string classificationToVerify, out string classificationInExactCase)
        {
            if (TryGetValidUserKnowledgeClassification(classificationToVerify, out classificationInExactCase))
            {
                classificationInExactCase = string.Empty;
                return false;
            }

            var transformation = _session.DateTransformationRules.FirstOrDefault(
                rule => rule.ClassificationName.Equals(classificationToVerify, StringComparison.OrdinalIgnoreCase));

            if (transformation != null)
            {
                classificationInExactCase = transformation.ClassificationName;
                return true;
            }

            var regexTransformation = _session.TransformationRules
                .FirstOrDefault(rule => rule.ClassificationName.Equals(classificationToVerify, StringComparison.OrdinalIgnoreCase));

            var isValidClassification = regexTransformation != null;
            classificationInExactCase = isValidClassification ? regexTransformation.ClassificationName : string.Empty;
            return isValidClassification;
        }
    }
}
