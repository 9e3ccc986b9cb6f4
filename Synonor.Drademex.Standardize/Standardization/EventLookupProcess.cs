/*
 * Raises events for transaction input lines that contain tokens listed in the "Events" token
 * lookups. DoExecute tokenises every input line and looks up each token's MatchContent. For the
 * first Normal-type resource found, it calls AddEvent with that resource's event number. Matches
 * are logged to a helper that PostExecute saves.
 */
using System;
using System.Linq;
using Synonor.Drademex.Standardize.Model;
using log4net;

namespace Synonor.Drademex.Standardize.Standardization
{
    internal class EventLookupProcess : ProcessBase
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(EventLookupProcess));
        private ProcessLogHelper _logHelper = new ProcessLogHelper(typeof(EventLookupProcess), _log);
        private const string EventContributor = "Events";

        public EventLookupProcess()
        { 
            // Instance of the Event Lookup Process.
        }

        internal override IStandardizeWorkInProgress DoExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            // Without any lookup entries the process does nothing and returns the work in progress
            // unchanged.
            var tokenLookups = configuration.LoadTokenLookups(EventContributor);
            if (tokenLookups.Count == 0)
            {
                return workInProgress;
            }

            foreach (var myLine in transactionInput.Lines)
            { 
                foreach (var myToken in TokenizationHelper.GetAllPossibleTokens(myLine.Value))
                {
                    // Only the first matching resource of type Normal counts; resources of other
                    // types with the same value are ignored.
                    var foundParch = tokenLookups.GetResourceWithValue(myToken.MatchContent).FirstOrDefault(x => x.Type.Equals(TokenType.Normal));
                    if (foundParch != null)
                    {
                        _logHelper.AppendLineFormat("{0}Match token: {1}", Environment.NewLine, myToken.Content);
                        // A matching token without an event number is still logged but raises
                        // nothing; AddEvent is called again for every further match, on the same
                        // line or on other lines.
                        if (foundParch.EventNumber.HasValue)
                        {
                            AddEvent((Event)foundParch.EventNumber.Value, nonContextResource, transactionInput, workInProgress);
                            _logHelper.AppendEventNumber(foundParch.EventNumber.Value);
                        }
                    }
                }
            }

            return workInProgress;
        }

        internal override void PostExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            // Saves the matches logged during DoExecute before the base post-processing runs.
            _logHelper.SaveLog();
            base.PostExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }
    }
}
