namespace Synonor.Drademex.Standardize.Standardization
{
    using System;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// The probability that a particular component of a line is classified as a
    /// component of type <see cref="ClassificationProbabilityType "/> with the name of
    /// the influencing token.
    /// </summary>
    internal class ClassificationProbability : ICloneable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClassificationProbability"/> class.
        /// </summary>
        /// <param name="name">The name of the influencing token or pattern.</param>
        /// <param name="type">The type of token that influences the calculation of
        /// the probability of classification.</param>
        /// <param name="value">The value of the influence of the token on the probability of
        /// the selected classification.</param>
        public ClassificationProbability(string name, ClassificationProbabilityType type, int value)
        {
            this.Name = name;
            this.ProbabilityType = type;
            this.Value = value;
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the name of the token or pattern that influences the
        /// selection of classification.
        /// </summary>
        /// <value>
        /// The Token Name or Pattern Identifier.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of token that influences the calculation of
        /// the probability of classification.
        /// </summary>
        /// <value>
        /// The type of token or pattern match that influences the probability
        /// of selection as a particular line item when standardizing formatted
        /// address line data.
        /// </value>
        public ClassificationProbabilityType ProbabilityType { get; set; }

        /// <summary>
        /// Gets or sets the value of the influence of the token on the
        /// probability of the selected classification.
        /// </summary>
        /// <value>
        /// The weight, positive or negative, that a particular
        /// classification token or pattern identifier contributes to the
        /// probability that the line is correctly classified as a particular
        /// line type.
        /// </value>
        public int Value { get; set; }

        #endregion

        #region ICloneable implementation

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // Name is a string, so the clone shares it; strings are immutable, so this is
            // equivalent to a deep copy.
            return new ClassificationProbability(this.Name, this.ProbabilityType, this.Value);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // The invariant culture keeps the formatted Value free of culture-specific number
            // formatting.
            sb.AppendFormat(CultureInfo.InvariantCulture, "ProbabilityType:{0}, Name:{1}, Value:{2}", this.ProbabilityType, this.Name, this.Value);

            return sb.ToString();
        }

        #endregion
    }
}
