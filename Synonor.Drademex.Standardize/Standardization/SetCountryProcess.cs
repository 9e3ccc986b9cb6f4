/*
 * Decides which country an address belongs to, records it on the work in progress, and raises
 * events that explain how it was reached. DoExecute scores countries with
 * CountryProbabilityCalculation and narrows the scores in DecideWinningCountries.
 * SpotCountryAndRaiseEvents weighs the result against the forced, transaction and session default
 * countries, and SetCountryToWorkInProgress then resolves the chosen ISO3 code to a CountryDetail,
 * throwing when the code is unknown. When exactly one country survives,
 * RaiseEventByContributionType adds an event naming the source that contributed most to it. Log
 * text accumulates in _logHelper and is saved in PostExecute.
 */
using Synonor.Drademex.Standardize.Dal;
using Synonor.Drademex.Standardize.Model;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Synonor.Drademex.Standardize.Standardization
{
    internal class SetCountryProcess : ProcessBase
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(SetCountryProcess));

        /// <summary>
        /// Per-instance buffer that DoExecute appends to and PostExecute saves.
        /// </summary>
        private ProcessLogHelper _logHelper = new ProcessLogHelper(typeof(SetCountryProcess), _log);

        /// <summary>
        /// Maps each country probability source to the line classification it draws on; both
        /// postcode sources share Postcode.
        /// </summary>
        internal static readonly IDictionary<CountryProbabilityType, string> CountryProbabilityTypeToClassificationMapping = new Dictionary<CountryProbabilityType, string>
        {
            {CountryProbabilityType.Country, "Country" },
            {CountryProbabilityType.PostcodePatterns, "Postcode" },
            {CountryProbabilityType.MajorLocalities, "Locality" },
            {CountryProbabilityType.PostcodePrefix, "Postcode" }
        };

        /// <summary>
        /// Event raised when a source supplies more than half of the winning confidence;
        /// RaiseEventByContributionType stops at the first qualifying source in this dictionary's
        /// enumeration.
        /// </summary>
        internal static readonly IDictionary<CountryProbabilityType, Event> CountryProbabilityTypeToEventMapping = new Dictionary<CountryProbabilityType, Event>
        {
            {CountryProbabilityType.Country, Event.CountryDescriptorToDeriveCountry },
            {CountryProbabilityType.PostcodePatterns, Event.PostcodePatternToDeriveCountry },
            {CountryProbabilityType.MajorLocalities, Event.MajorLocalityToDeriveCountry },
            {CountryProbabilityType.PostcodePrefix, Event.PostcodePrefixToDeriveCountry }
        };

        /// <summary>
        /// Distinct classification names from the mapping above, which gives three: Country,
        /// Postcode and Locality.
        /// </summary>
        internal static readonly List<string> CountryClassifications = CountryProbabilityTypeToClassificationMapping.Select(e => e.Value).Distinct().ToList();

        public SetCountryProcess() : base() { }

        internal override IStandardizeWorkInProgress DoExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            CountryProbabilityCalculation probabilityCalculation = new CountryProbabilityCalculation(workInProgress.GetCountryMatrix(), workInProgress, transactionInput);

            // Scores come back keyed by the same strings that are later matched against
            // CountryDetail.Iso3.
            Dictionary<string, double> spottedCountryConfidence = probabilityCalculation.GetCountryProbabilities();

            // Can hold no entry, one entry or several; the count steers which branch
            // SpotCountryAndRaiseEvents takes.
            Dictionary<string, double> spottedCountries = DecideWinningCountries(spottedCountryConfidence);

            // Returns an empty string when no country could be settled on.
            string finalIncSpottedCountry = SpotCountryAndRaiseEvents(spottedCountries, nonContextResource, transactionInput, workInProgress);

            // Runs after the events above and can throw for an unknown code, in which case none of
            // the logging below happens.
            SetCountryToWorkInProgress(nonContextResource, transactionInput, workInProgress, finalIncSpottedCountry);

            _logHelper.AppendLine(probabilityCalculation.ToString());

            // The transaction default is logged in preference to the session default, the same
            // precedence used when the country is chosen.
            if (transactionInput.DefaultCountry != null)
            {
                _logHelper.AppendTaskHeader("Transaction Influence");
                _logHelper.AppendLineFormat("{0}, {1}, Forced {2}",
                                                 transactionInput.DefaultCountry.Iso3,
                                                 transactionInput.DefaultCountryProbability,
                                                 transactionInput.IsDefaultCountryForced);
            }
            else if (transactionInput.SessionParameter.DefaultCountry != null)
            {
                _logHelper.AppendTaskHeader("Session Influence");
                _logHelper.AppendLineFormat("{0}, {1}", transactionInput.SessionParameter.DefaultCountry.Iso3, transactionInput.SessionParameter.DefaultCountryProbability);
            }
            else
            {
                _logHelper.AppendLine("No Influence.");
            }

            _logHelper.AppendTaskHeader("Country confidences");
            foreach (var spottedCountry in spottedCountryConfidence)
            {
                _logHelper.AppendLineFormat("{0}, {1}", spottedCountry.Key, spottedCountry.Value);
            }

            _logHelper.AppendTaskHeader("Country possibilities");
            foreach (var eachCountry in spottedCountries)
            {
                _logHelper.AppendLineFormat("{0}, {1}", eachCountry.Key, eachCountry.Value);
            }

            _logHelper.AppendTaskHeader("Winning country").AppendLine(finalIncSpottedCountry);

            return workInProgress;
        }

        internal override void PostExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            _logHelper.SaveLog();

            base.PostExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }

        /// <summary>
        /// Checks the country probabilities, compares them to the threshold and builds a dictionary of those who are considered to be good enough.
        /// Then, again, compares the winning country probability to other country probabilities and keeps only those close enough to the winner.
        /// </summary>
        /// <param name="countryProbabilities"></param>
        /// <returns>The countries whose probability is close enough to the winning country probability. If NO countries match the threshold value, then this will return an empty dictionary.</returns>
        private static Dictionary<string, double> DecideWinningCountries(Dictionary<string, double> countryProbabilities)
        {
            // Starts as a zero-valued pair and is only read after at least one country has passed
            // the floor.
            KeyValuePair<string, double> topCountryKvp = new KeyValuePair<string, double>();
            double topConfidence = 0;

            Dictionary<string, double> topThreePossibilities = new Dictionary<string, double>();

            foreach (KeyValuePair<string, double> kvp in countryProbabilities)
            {
                // Floor of 40, inclusive; every country at or above it is kept, with no limit on
                // their count.
                if (kvp.Value >= 40)
                {
                    topThreePossibilities.Add(kvp.Key, kvp.Value);
                    // Strict > keeps the first of equal top scores, which leaves the result
                    // unchanged because only the top value is used afterwards.
                    if (kvp.Value > topConfidence)
                    {
                        topConfidence = kvp.Value;
                        topCountryKvp = kvp;
                    }
                }
            }

            // No country reached 40, so the empty dictionary is returned before the top value is
            // used.
            if (topThreePossibilities.Count < 1)
            {
                return topThreePossibilities;
            }

            // Keeps countries within 40 of the top. Example: GBR 85, USA 50, AUS 41 and NZL 30
            // leave GBR, USA and AUS after the floor; AUS is 44 behind and drops, giving GBR and
            // USA.
            return topThreePossibilities.Where(e => topCountryKvp.Value - e.Value <= 40)
                                        .ToDictionary(e => e.Key, g => g.Value);
        }

        /// <summary>
        /// Calculates the percenatage that the given contribution is against the winning confidence.
        /// If we have the following:
        /// <list type="number">
        /// <item>Country = USA, Confidence = 42.0</item>
        /// <item>Country = GBR, Confidence = 61.6</item>
        /// </list>
        /// And country USA is given user suppliedISO and its contribution is 21 then the level of contribution of the user ISO IS:
        /// 
        /// 21/61.6 = 34%
        /// 
        /// </summary>
        /// <param name="contribution">The contribution of the incumbent category.</param>
        /// <param name="winningConfidence">The highest Incumbent contribution.</param>
        /// <returns>The percentage of the given contribution against the winning conficence.</returns>
        private static double CalculateContributionPercentage(double contribution, double winningConfidence)
        {
            // Only called with a winning confidence of at least 40, the single survivor of
            // DecideWinningCountries, so the divisor is never zero.
            return (contribution / winningConfidence) * 100;
        }

        /// <summary>
        /// Checks if the give classification percentage is higher than 50.
        /// </summary>
        /// <param name="classPercentage"></param>
        /// <returns>true if its higher than 50; false otherwise.</returns>
        private static bool CheckConfidenceToRaiseEvent(double classPercentage)
        {
            // Exactly 50 returns false.
            if (classPercentage > 50)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Set country in workInProgress based on country passed in.
        /// </summary>
        /// <param name="nonContextResource"></param>
        /// <param name="transactionInput"></param>
        /// <param name="workInProgress"></param>
        /// <param name="spottedCountry"></param>
        private void SetCountryToWorkInProgress(INonContextResource nonContextResource, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress, string spottedCountry)
        {
            // An empty or whitespace code leaves CountrySpotted untouched; this happens when no
            // spotted or default country applied.
            if (!string.IsNullOrWhiteSpace(spottedCountry))
            {
                // String.Equals here is an ordinal, case-sensitive comparison of the ISO3 code.
                CountryDetail spottedCountryDetail = nonContextResource.CountryDetails.Cast<CountryDetail>()
                                 .Where(countryDetail => countryDetail.Iso3.Equals(spottedCountry))
                                 .FirstOrDefault();

                if (spottedCountryDetail != null)
                {
                    workInProgress.CountrySpotted = spottedCountryDetail;
                }
                else
                {
                    _log.Warn("Country not supported: " + spottedCountry);
                    // The event is added before the exception is thrown, so it is already on the
                    // work in progress when processing stops.
                    AddEvent(Event.InvalidSuppliedIsoCountrySpottingUsed, nonContextResource, transactionInput, workInProgress);

                    throw new StandardizeException("Country not supported:" + spottedCountry);
                }
            }
        }

        private string SpotCountryAndRaiseEvents(Dictionary<string, double> spottedCountries, INonContextResource nonContextResource, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            bool isDefaultCountryForced = transactionInput.IsDefaultCountryForced;
            bool isSessionDefaultCountryNotNull = transactionInput.SessionParameter.DefaultCountry != null;
            // Absent defaults become null ISO3 strings, so the branches below never dereference
            // them.
            string sessionDefaultCountryIso3 = isSessionDefaultCountryNotNull ? transactionInput.SessionParameter.DefaultCountry.Iso3 : null;
            bool isDefaultCountryNotNull = transactionInput.DefaultCountry != null;
            string transactionDefaultCountryIso3 = isDefaultCountryNotNull ? transactionInput.DefaultCountry.Iso3 : null;
            bool spottedCountryIsSingle = spottedCountries.Count == 1;
            bool spottedCountryIsMultiple = spottedCountries.Count > 1;
            string finalSpottedCountry = string.Empty;

            if (isDefaultCountryForced) // ISB - User ISO Country takes precedence
            {
                if (!string.IsNullOrEmpty(transactionDefaultCountryIso3))
                {
                    finalSpottedCountry = transactionDefaultCountryIso3;
                }
                AddEvent(Event.CountryAssignedToUserSuppliedIso, nonContextResource, transactionInput, workInProgress);

                // Only a single survivor is compared; with several survivors or none, the forced
                // country stands and no mismatch event is raised. With no transaction default the
                // result stays empty.
                if (spottedCountryIsSingle) // IFE - spotted country different from supplied?
                {
                    if (!finalSpottedCountry.Equals(spottedCountries.FirstOrDefault().Key))
                    {
                        AddEvent(Event.UserSuppliedIsoNotSupportedByAddress, nonContextResource, transactionInput, workInProgress);
                    }
                }
            }
            else if (spottedCountryIsSingle) // ISA - No User ISO country, but one country separated from others
            {
                finalSpottedCountry = spottedCountries.FirstOrDefault().Key;

                // The mismatch event needs a transaction default that differs from the single
                // spotted country; the country chosen is still the spotted one.
                if (isDefaultCountryNotNull && !finalSpottedCountry.Equals(transactionDefaultCountryIso3))
                {
                    AddEvent(Event.UserSuppliedIsoNotSupportedByAddress, nonContextResource, transactionInput, workInProgress);
                }

                /*** Raise Event depending on country combo scheme ***/
                double winningConfidence = spottedCountries.FirstOrDefault().Value;

                // This is the only call site, so the winning confidence passed in is always at
                // least 40.
                RaiseEventByContributionType(finalSpottedCountry, winningConfidence, nonContextResource, transactionInput, workInProgress);
            }
            else if (isDefaultCountryNotNull) // Two possibles: the country is not supported, or the address has a weak or invalid identifier. 
            {
                finalSpottedCountry = transactionDefaultCountryIso3;    // ISC - First off, set the final country, which is the suppliedISO...

                // Reached with zero or several survivors; the supplied code is used as is, and
                // both events record that the address did not single it out.
                AddEvent(Event.CountryAssignedToUserSuppliedIso, nonContextResource, transactionInput, workInProgress);
                AddEvent(Event.UserSuppliedIsoNotSupportedByAddress, nonContextResource, transactionInput, workInProgress);
            }
            else
            {
                // Example: with no defaults at all, survivors GBR and USA raise
                // PossibleMultipleCountryOfOrigin and then TransactionProcessUnderGlobalContext,
                // and the result stays empty.
                if (spottedCountryIsMultiple)
                {
                    AddEvent(Event.PossibleMultipleCountryOfOrigin, nonContextResource, transactionInput, workInProgress);
                }
                else
                {
                    AddEvent(Event.UnableToDeriveCountryFromAddress, nonContextResource, transactionInput, workInProgress);
                }

                // Example: a session default of NZL with no survivors raises
                // UnableToDeriveCountryFromAddress, then CountryAssignedToDefaultIso, and NZL is
                // returned.
                if (isSessionDefaultCountryNotNull)
                {
                    finalSpottedCountry = sessionDefaultCountryIso3;
                    AddEvent(Event.CountryAssignedToDefaultIso, nonContextResource, transactionInput, workInProgress);
                }
                else
                {
                    AddEvent(Event.TransactionProcessUnderGlobalContext, nonContextResource, transactionInput, workInProgress);
                }
            }

            // Still the empty string when no branch set a country.
            return finalSpottedCountry;
        }

        /// <summary>
        /// Calculates the percenatage and level of contribution of the ISO countries supplied as well as the Session country (if any).
        /// Once these are calulated, proceeds to raise the applicable event.
        /// </summary>
        /// <param name="finalCountry"></param>
        /// <param name="winningConfidence">The highest total contribution. </param>
        /// <param name="nonContextResource"></param>
        /// <param name="transactionInput"></param>
        /// <param name="workInProgress"></param>
        /// <returns>Always true.</returns>
        private bool RaiseEventByContributionType(string finalCountry, double winningConfidence, INonContextResource nonContextResource, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            Event? eventToRaise = null;
            double contribution = 0;
            double contributionPercentage = 0;

            bool isDefaultCountryNotNull = transactionInput.DefaultCountry != null;
            bool isSessionDefaultCountryNotNull = transactionInput.SessionParameter.DefaultCountry != null;

            // The transaction default is checked first and the match ignores case. Example: a
            // probability of 35 against a winning confidence of 60 gives 58.3 percent, over 50, so
            // CountryAssignedToUserSuppliedIso is chosen.
            if (isDefaultCountryNotNull && finalCountry.Equals(transactionInput.DefaultCountry.Iso3, StringComparison.OrdinalIgnoreCase))
            {
                contribution = transactionInput.DefaultCountryProbability;
                contributionPercentage = CalculateContributionPercentage(contribution, winningConfidence);

                if (CheckConfidenceToRaiseEvent(contributionPercentage))
                {
                    eventToRaise = Event.CountryAssignedToUserSuppliedIso;
                }
            }
            else if (!isDefaultCountryNotNull & isSessionDefaultCountryNotNull && finalCountry.Equals(transactionInput.SessionParameter.DefaultCountry.Iso3, StringComparison.OrdinalIgnoreCase))
            {
                contribution = transactionInput.SessionParameter.DefaultCountryProbability;
                contributionPercentage = CalculateContributionPercentage(contribution, winningConfidence);

                if (CheckConfidenceToRaiseEvent(contributionPercentage))
                {
                    eventToRaise = Event.CountryAssignedToDefaultIso;
                }
            }

            // Reached when no default matched or its share was 50 percent or less; for example, 25
            // against 60 gives 41.7 percent and falls through to here.
            if (!eventToRaise.HasValue)
            {
                // A fresh calculation over the same matrix and input gives the per-source
                // contributions for the chosen country alone.
                CountryProbabilityCalculation probabilityCalculation = new CountryProbabilityCalculation(workInProgress.GetCountryMatrix(), workInProgress, transactionInput);
                Dictionary<CountryProbabilityType, double> probabilityDictionary = probabilityCalculation.GetAllLineProbabilityByProbabilityType(finalCountry);

                foreach (KeyValuePair<CountryProbabilityType, Event> probabilityCategoryToEventRelation in CountryProbabilityTypeToEventMapping)
                {
                    CountryProbabilityType probabilityCategory = probabilityCategoryToEventRelation.Key;
                    Event potentialEventToRaise = probabilityCategoryToEventRelation.Value;

                    // Sources missing from the result are skipped; the first present source above
                    // 50 percent decides the event.
                    if (probabilityDictionary.ContainsKey(probabilityCategory))
                    {
                        contribution = probabilityDictionary[probabilityCategory];
                        contributionPercentage = CalculateContributionPercentage(contribution, winningConfidence);

                        if (CheckConfidenceToRaiseEvent(contributionPercentage))
                        {
                            eventToRaise = potentialEventToRaise;
                            break;
                        }
                    }
                }
            }

            if (eventToRaise.HasValue)
            {
                AddEvent(eventToRaise.Value, nonContextResource, transactionInput, workInProgress);
                _logHelper.AppendTaskHeader("Raise event by contribution");
                // contribution and contributionPercentage hold the figures of the source that
                // produced the event.
                _logHelper.AppendLineFormat("{0} / {1} = {2}", contribution, winningConfidence, contributionPercentage);
            }
            else
            {
                // No single source passed 50 percent, so the country is credited to the sources in
                // combination.
                AddEvent(Event.CombinationTechniquesToDeriveCountry, nonContextResource, transactionInput, workInProgress);
                _logHelper.AppendTaskHeader("Raise event by contribution")
                          .AppendLine("N/A");
            }

            return true;
        }
    }
}
