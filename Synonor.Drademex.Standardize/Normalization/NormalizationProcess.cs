using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Synonor.Drademex.Standardize.Model;
using Synonor.Drademex.Standardize.Standardization;
using log4net;

namespace Synonor.Drademex.Standardize.Normalization
{
	/// <summary>
	/// Collects the events raised while one StandardizeResult is normalized; normalization events
	/// are kept per element, derivation events in one list.
	/// </summary>
	internal class NormalizationProcess
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(NormalizationProcess));
		private Dictionary<string, List<StandardizeEvent>> _raisedNormalizationEvents;
		private List<StandardizeEvent> _raisedDerivationEvents;
		private Dictionary<uint, DescriptiveEvent> _eventLookup;

		private ProcessLogHelper _logHelper = new ProcessLogHelper(typeof(NormalizationProcess), _log);

		/// <summary>
		/// With no definitions the lookup stays empty, so no event can ever be raised.
		/// </summary>
		public NormalizationProcess()
			: this(new DescriptiveEvent[0])
		{ }

		public NormalizationProcess(IEnumerable<DescriptiveEvent> eventDefinitions)
		{
			if (eventDefinitions == null)
			{
				throw new ArgumentNullException("eventDefinitions");
			}

			_eventLookup = new Dictionary<uint, DescriptiveEvent>();

			foreach (DescriptiveEvent descriptiveEvent in eventDefinitions)
			{
				// Dictionary.Add throws on a duplicate event number, so the definitions passed in
				// must have unique numbers.
				_eventLookup.Add(descriptiveEvent.Number, descriptiveEvent);
			}
			_raisedNormalizationEvents = new Dictionary<string, List<StandardizeEvent>>();
			_raisedDerivationEvents = new List<StandardizeEvent>();
		}

		public List<StandardizeEvent> EventRaised
		{
			get
			{
				// Distinct collapses the same event instance raised under more than one element;
				// derivation events are not deduplicated and come first.
				var normalizationEvents = _raisedNormalizationEvents.SelectMany(events => events.Value).Distinct();
				return _raisedDerivationEvents.Concat(normalizationEvents).ToList();
			}
		}

		public void RaiseDerivationEvent(ClassifiedLineItem classifiedItem)
		{
			int eventNumber = NormalizationHelper.GetDerivationEvent(classifiedItem.Name);
			// Zero means the classified item's name has no derivation event mapped.
			if (eventNumber.Equals(0))
			{
				return;
			}
			UInt32 key = Convert.ToUInt32(eventNumber);

			// A mapped number without a definition is skipped silently instead of failing.
			if (!_eventLookup.ContainsKey(key))
			{
				return;
			}

			var descriptiveEvent = _eventLookup[key];
			_raisedDerivationEvents.Add(new StandardizeEvent()
			{
				TypeId = eventNumber,
				Name = descriptiveEvent.Description,
				Severity = descriptiveEvent.Severity
			});
		}

		// This is the overarching normalization process which is executed at the central premise class level (StandardizeResult class).
		// Pres Norm event is raised by the specific element and passed to the StandardizeResult class for consolidation. 
		// It is possible that multiple elements raise the event, this is the same event type id.
		// Note: If the element has no impact, no processing required e.g. PreNormalization({Locality = "SAO PAULO"}) will have no impact as the pre-norm for locality operates at the element level e.g. the highest level of granularity with just Standard Spelling e.g. LE0001	SAO PAULO	SAO PAULO		
		public void Normalize(
		  StandardizeResult standardizeResult,
		  string normalizationElement,
		  params NormalizationOperation[] operations)
		{
			if (operations == null)
			{
				throw new ArgumentNullException("operations", "Normalization operations cannot be null.");
			}

			// Get the appropriate list of normalization objects using a Func<TSource,TResult> lambda expression: NormalizationState has the building blocks to program logic
			Normalize(standardizeResult, normalizationElement, operations.Select(t => ConvertToNormalizationState(t)).ToArray());
		}

		public void Normalize(
		  StandardizeResult standardizeResult,
		  string normalizationElement,
		  NormalizationState[] normalizationStatesToProcess)
		{
			if (String.IsNullOrEmpty(normalizationElement))
			{
				throw new ArgumentNullException("normalizationElement", "Normalization element cannot be null or empty.");
			}
			// Rejects repeats such as (StandardSpelling, StandardSpelling); Distinct count 1
			// against length 2 throws.
			if (!normalizationStatesToProcess.Length.Equals(normalizationStatesToProcess.Distinct().Count()))
			{
				throw new StandardizeException("Duplicated normalization operation types specified.");
			}
			if (!NormalizationHelper.SupportedNormalizationElements.Contains(normalizationElement))
			{
				throw new StandardizeException("Normalization element is not supported: " + normalizationElement);
			}

			// Contextual composition
			// List of atomic attributes to normalize e.g. Name.Edited; ClassifiedLines
			ReadOnlyCollection <string> transformAtomicContexts = NormalizationHelper.GetAtomicContextForElement(normalizationElement);
			string transformClassificationContext = NormalizationHelper.GetClassificationContextForElement(normalizationElement);

			// All of the normalization elements are exist in AtomicComponents of StandardizeResult. Ensure that retrieve them all.
			var atomicEntitiesToTransform = standardizeResult.AtomicComponents
				.Where(t => transformAtomicContexts.Contains(t.Name));
			// Only ClassifiedLine exists in ClassifiedLines of StandardizeResult. Ensure that retrieve them all.
			var classifiedEntitiesToTransform = standardizeResult.ClassifiedLines
				.Where(t => transformClassificationContext.Equals(t.Name));

			// Union: We have atomic attributes to normalize e.g. Name.Edited; and ClassifiedLines
			var entitiesToTransform = atomicEntitiesToTransform.Concat(classifiedEntitiesToTransform);

			// Normalization state
			_logHelper.AppendTaskHeader("[ Pre-Normalize ]");

			var appliedNormalizationStates = new List<NormalizationState>();
			foreach (ClassifiedLineItem classifiedItemToTransform in entitiesToTransform)
			{
				// Logging
				_logHelper.AppendLineFormat("{0}: \"{1}\"", classifiedItemToTransform.Name, classifiedItemToTransform.Value);

				// Each item reports the states it actually applied; these are merged across all
				// items before events are chosen.
				var processedTransformStates = classifiedItemToTransform.Normalize(normalizationElement, normalizationStatesToProcess);
				appliedNormalizationStates.AddRange(processedTransformStates);
			}

			// Logging
			_logHelper.AppendLineFormat(" ~ Normalization requested on {0}: {1}", normalizationElement, string.Join(", ", normalizationStatesToProcess.Select(t => t.ToString())));
			_logHelper.AppendTaskHeader("[ Post-Normalize ]");
			// entitiesToTransform is a deferred query, so it is evaluated again here and shows the
			// values after normalization.
			foreach (ClassifiedLineItem classifiedItemToTransform in entitiesToTransform)
			{
				// Logging
				_logHelper.AppendLineFormat("{0}: \"{1}\"", classifiedItemToTransform.Name, classifiedItemToTransform.Value);
			}
			// Several items applying the same state, e.g. two StandardAbbreviation results, count
			// as one state.
			var finalAppliedStates = appliedNormalizationStates.Distinct();

			// Logging
			_logHelper.AppendLineFormat(" ~ Normalization applied on {0}: {1}", normalizationElement, string.Join(", ", finalAppliedStates.Select(t => t.ToString())));

			// NormalizationState object to select the event raised
			RaiseNormalizationEvent(normalizationElement, finalAppliedStates);

			// Save Log
			_logHelper.SaveLog();
		}

		private static NormalizationState ConvertToNormalizationState(NormalizationOperation operation)
		{
			switch (operation)
			{
				case NormalizationOperation.StandardSpelling:
					return NormalizationState.StandardSpelling;
				case NormalizationOperation.StandardAbbreviation:
					return NormalizationState.StandardAbbreviation;
				case NormalizationOperation.PrimaryLanguage:
					return NormalizationState.PrimaryLanguage;
			}

			// Unmapped operations become None; this path needs a new enum case to be added to the
			// switch.
			return NormalizationState.None;
		}

		private void RaiseNormalizationEvent(string normalizationElement, IEnumerable<NormalizationState> appliedStates)
		{
			// Return if there is no normalization applied
			if (appliedStates.Count().Equals(0))
			{
				_logHelper.AppendLine(" ~ No event raised.");
				return;
			}

			var raisedStandardizationEvents = new List<StandardizeEvent>();
			// The list for an element is created once and reused on later calls for the same
			// element.
			if (_raisedNormalizationEvents.ContainsKey(normalizationElement) == false)
			{
				_raisedNormalizationEvents.Add(normalizationElement, new List<StandardizeEvent>());
			}

			// Loop for each normalization state that was applied
			// Multiple states can be applied e.g. aBBr. vs avenue
			foreach (NormalizationState appliedState in appliedStates)
			{
				int eventNumber;

				if (NormalizationHelper.ShouldRaiseNormalizationEvent(normalizationElement, appliedState, out eventNumber))
				{
					var normalizationEvent = _raisedNormalizationEvents[normalizationElement]
						.FirstOrDefault(e => e.TypeId.Equals(eventNumber));

					// An event already raised for this element is reused, so it is not created
					// twice.
					if (normalizationEvent == null)
					{
						UInt32 key = Convert.ToUInt32(eventNumber);

						if (!_eventLookup.ContainsKey(key))
						{
							continue;
						}

						var descriptiveEvent = _eventLookup[key];

						normalizationEvent = new StandardizeEvent()
						{
							TypeId = eventNumber,
							Name = descriptiveEvent.Description,
							Severity = descriptiveEvent.Severity,
						};
					}

					raisedStandardizationEvents.Add(normalizationEvent);
				}
			}

			// Replaces rather than appends, so the latest call for an element decides its events;
			// a call that applies nothing leaves the earlier events in place.
			_raisedNormalizationEvents[normalizationElement].Clear();
			_raisedNormalizationEvents[normalizationElement].AddRange(raisedStandardizationEvents);

			// Logging
			_logHelper.AppendLineFormat(
				" ~ Event Raised: {0}",
				string.Join(",", _raisedNormalizationEvents[normalizationElement].Select(e => e.TypeId)));
		}
	}
}
