using System;
using System.Collections.ObjectModel;
using Synonor.Drademex.Standardize.Dal;
using Synonor.Drademex.Standardize.Model;
using Synonor.Drademex.Standardize.Standardization;


namespace Synonor.Drademex.Standardize
{
    /// <summary>
    /// Represents and object that contain necessary data to be recorded in the Transaction Data Repository for reporting. 
    /// </summary>
    /// 
    /// 
    public class StandardizeEvent
    {
        #region Private/Protected Properties that should not be included in user documentation
        /// <summary>
        /// Internal <see cref="StandardizeTransactionInput" /> object to be used when massaging and outputting StandardizeEvents. Needed as the <see cref="StandardizeOuput"/> 
        /// object is supposed to be immutable. 
        /// </summary>
        internal IStandardizeTransactionInput TransactionInput { get; set; }

        /// <summary>
        /// Internal <see cref="ReadOnlyCollection{ClassifiedLineItem}"/> object to be used when massaging and outputting a StandardizedEvent(s) into their 
        /// corresponding variables. MAY or MAY NOT get classified lines, so the property is created with internal access only - as well as making the object
        /// ReadOnly.
        /// Should the object NOT have any value in it, then all classified lines WILL BE STORED in the standardizedEvents and used to map to variables.
        /// </summary>
        internal ReadOnlyCollection<ClassifiedLineItem> ClassifiedLines { get; set; }
        #endregion Private/Internal Properties

        /// <summary>
        /// Assigned once per instance and exposed read-only, so every event carries its own fixed
        /// identifier.
        /// </summary>
        private Guid _eventGuid = Guid.NewGuid();

        #region Properties

        /// <summary>
        /// Global Unique ID (GUID) that identifies the standardised event.
        /// </summary>
        /// 
        public Guid EventId
        {
            get { return _eventGuid; }
        }

        /// <summary>
        /// Custom dictionary (tracker) number.
        /// </summary>
        /// 
        public int TypeId { get; set; }

        /// <summary>
        /// Event name.
        /// </summary>
        /// 
        public string Name { get; set; }

        /// <summary>
        /// Indicates how the text was reformatted by the transform.
        /// </summary>
        /// 
        public TransformationPattern TransformPatternType { get; set; }

        /// <summary>
        /// Transform type.
        /// </summary>
        /// 
        public TransformType TransformType { get; set; }

        /// <summary>
        /// Regex pattern matching the text.
        /// </summary>
        /// 
        public string PatternMatched { get; set; }

        /// <summary>
        /// Event severity (ERROR(1), WARNING(2), INFORMATION(4)).
        /// </summary>
        /// 
        public DescriptiveEventSeverity Severity { get; set; }

        /// <summary>
        /// String text matched in a dictionary (or classification).
        /// </summary>
        /// 
        public string StringMatched { get; set; }

        #endregion Standard Properties

        #region Constructors

        /// <summary>
        /// Creates an instance of the StandardizeEvent object.
        /// </summary>
        public StandardizeEvent()
        {
        }

        #endregion Constructors
    }

}
