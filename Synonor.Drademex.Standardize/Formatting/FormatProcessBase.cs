/*
 * Base for a formatting step: Execute runs PreExecute, DoExecute and PostExecute in that order on
 * one shared work-in-progress. AddEvent turns an event type into a recorded event using the
 * definitions carried by the resource. Both hooks do nothing unless overridden.
 */
using System;

namespace Synonor.Drademex.Standardize.Formatting
{
    public abstract class FormatProcessBase
    {
        #region Internal Methods

        internal abstract IFormatWorkInProgress DoExecute(IFormatResource nonContextResource, IFormatInput formatInput, IFormatWorkInProgress workInProgress);

        /// <summary>
        /// Finds the definition by the event type's integer value; the dictionary indexer throws
        /// KeyNotFoundException if it is absent. The event is filed under this step's runtime type.
        /// </summary>
        internal void AddEvent(EventType eventType, IFormatResource nonContextResource, IFormatWorkInProgress workInProgress, IFormatInput formatInput)
        {
            if (nonContextResource == null)
            {
                throw new ArgumentNullException("nonContextResource");
            }

            if (workInProgress == null)
            {
                throw new ArgumentNullException("workInProgress");
            }

            IFormatEvent eventDefition = nonContextResource.EventDefinitions[(int)eventType];
            FormatEvent e = new FormatEvent(eventDefition.Description, eventDefition.EventType, eventDefition.Severity);
            e.FormatInput = formatInput;
            workInProgress.AddEvent(this, e);
        }


        /// <summary>
        /// With no try/finally, an exception from DoExecute propagates and PostExecute does not
        /// run.
        /// </summary>
        internal IFormatWorkInProgress Execute(IFormatResource nonContextResource, IFormatInput formatInput, IFormatWorkInProgress workInProgress)
        {
            PreExecute(nonContextResource, formatInput, workInProgress);
            IFormatWorkInProgress result = DoExecute(nonContextResource, formatInput, workInProgress);
            PostExecute(nonContextResource, formatInput, workInProgress);

            return result;
        }

        internal virtual void PreExecute(IFormatResource nonContextResource, IFormatInput formatInput, IFormatWorkInProgress workInProgress)
        { }

        internal virtual void PostExecute(IFormatResource nonContextResource, IFormatInput formatInput, IFormatWorkInProgress workInProgress)
        { }

        #endregion
    }
}
