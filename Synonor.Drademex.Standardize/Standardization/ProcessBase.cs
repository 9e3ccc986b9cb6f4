/*
 * Defines the shared lifecycle of a standardization step and the way it raises events. Execute
 * calls PreExecute, DoExecute and PostExecute in that order on the same resources and work in
 * progress, then returns what DoExecute returned. Subclasses such as PostcodeTokenizationProcess
 * supply DoExecute and may override the two hooks. The AddEvent overloads map an Event value to
 * its definition in the non-context resource and record the resulting StandardizeEvent on the work
 * in progress.
 */
namespace Synonor.Drademex.Standardize.Standardization
{
    using Model;

    public abstract class ProcessBase
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(ProcessBase));

        /// <summary>
        /// Each step receives the work in progress and returns it, either the same object changed
        /// in place or another one that Execute passes back to the caller.
        /// </summary>
        internal abstract IStandardizeWorkInProgress DoExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress);

        internal void AddEvent(Event eventToRaise, INonContextResource nonContextResource, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            // The Event value is cast to uint to key EventDefinitions; an undefined number is
            // logged as a warning and the event is dropped rather than throwing.
            var eventNumber = (uint)eventToRaise;
            if (!nonContextResource.EventDefinitions.ContainsKey(eventNumber))
            {
                _log.Warn("Application trying to raise an event that does not exists! ID: " + eventNumber);
                return;
            }

            var descriptiveEvent = nonContextResource.EventDefinitions[eventNumber];
            // Name and TypeId come from the configured definition, not from the enum, so the
            // stored text is the definition's description.
            var standardizeEvent = new StandardizeEvent()
                                       {
                                           Name = descriptiveEvent.Description,
                                           TypeId = (int)descriptiveEvent.Number,
                                           TransactionInput = transactionInput,
                                           Severity = descriptiveEvent.Severity
                                       };

            // Add the event to the current work in progress
            workInProgress.AddEvent(this, standardizeEvent);
        }

        /// <summary>
        /// Also records which transformation pattern matched and on what text; PatternAnalysis
        /// filters by TransformPatternType and groups and prints PatternMatched and StringMatched,
        /// so events meant for that report need this overload.
        /// </summary>
        internal void AddEvent(Event eventToRaise, INonContextResource nonContextResource, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress, TransformationPattern transformPattern, TransformType transformType, string patternMatched, string stringMatched)
        {
            var eventNumber = (uint)eventToRaise;
            if (!nonContextResource.EventDefinitions.ContainsKey(eventNumber))
            {
                _log.Warn("Application trying to raise an event that does not exists! ID: " + eventNumber);
                return;
            }

            var descriptiveEvent = nonContextResource.EventDefinitions[eventNumber];
            var standardizeEvent = new StandardizeEvent()
                                       {
                                           Name = descriptiveEvent.Description,
                                           TypeId = (int)descriptiveEvent.Number,
                                           TransactionInput = transactionInput,
                                           PatternMatched = patternMatched,
                                           TransformPatternType = transformPattern,
                                           TransformType = transformType,
                                           Severity = descriptiveEvent.Severity,
                                           StringMatched = stringMatched
                                       };

            // Add the event to the current work in progress
            workInProgress.AddEvent(this, standardizeEvent);
        }

        /// <summary>
        /// There is no try/finally: if DoExecute throws, PostExecute does not run, so state a
        /// subclass flushes there, such as the postcode step's log buffer, stays unwritten.
        /// </summary>
        internal IStandardizeWorkInProgress Execute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            this.PreExecute(nonContextResource, configuration, transactionInput, workInProgress);
            var result = this.DoExecute(nonContextResource, configuration, transactionInput, workInProgress);
            this.PostExecute(nonContextResource, configuration, transactionInput, workInProgress);

            return result;
        }

        /// <summary>
        /// Both hooks are empty by default, so an override that skips the base call loses nothing
        /// here.
        /// </summary>
        internal virtual void PreExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
        }

        internal virtual void PostExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
        }
    }
}
