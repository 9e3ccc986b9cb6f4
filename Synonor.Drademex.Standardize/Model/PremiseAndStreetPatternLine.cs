using System;
using System.Runtime.Serialization;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Represents the premise and street pattern line.
    /// </summary>
    [Serializable]
    public class PremiseAndStreetPatternLine : PatternLine
    {
        #region Fields
        /// <summary>
        /// The const is compiled into the code and is never stored as a field, so it does not take
        /// part in serialization.
        /// </summary>
        [NonSerialized]
        private const int ModelVersion = 1;

        private string _subClassification;
        private string _classification;
        #endregion

        #region Methods
        /// <summary>
        /// Initializes a new instance of the <see cref="PremiseAndStreetPatternLine"/> class.
        /// </summary>
        /// <param name="items">The items.</param>
        public PremiseAndStreetPatternLine(PatternItem[] items)
            : base(items)
        {
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the classification.
        /// </summary>
        /// <value>The classification.</value>
        public string Classification
        {
            get
            {
                return this._classification;
            }
            set
            {
                this._classification = value;
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets the serialized version.
        /// </summary>
        /// <value>The serialized version.</value>
        private int SerializedVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Updates the version.
        /// </summary>
        /// <param name="context">The context.</param>
        [OnSerializing]
        private void UpdateVersion(StreamingContext context)
        {
            this.SerializedVersion = ModelVersion;
        }

        /// <summary>
        /// Upgrades the model.
        /// </summary>
        /// <param name="context">The context.</param>
        [OnDeserialized]
        private void UpgradeModel(StreamingContext context)
        {
            // Version 0 means the data was serialized before versioning existed. The
            // classification is derived from the older sub-classification field and that field is
            // then cleared.
            if (this.SerializedVersion == 0)
            {
                this._classification = string.IsNullOrEmpty(_subClassification) ? "Unclassified" : "PremiseAndStreet";
                this._subClassification = string.Empty;
                // Raises the version to 1 so a later serialization writes the current version.
                this.SerializedVersion++;
            }
        }
    }
}
