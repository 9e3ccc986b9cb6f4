using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Formatting
{

    /// <summary>
    /// Represent a class layout line component that will be use to configure layout lines.
    /// </summary>
    internal class FormatLayoutLine : IFormatLayoutLine
    {
        #region private members

        /// <summary>
        /// The join precedence
        /// </summary>
        private int _joinPrecedence;

        /// <summary>
        /// List of layout line elements.
        /// </summary>
        private List<string> _lineElements;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="FormatLayoutLine"/> class.
        /// </summary>
        /// <param name="retainBlank">if set to <c>true</c> [retain blank].</param>
        public FormatLayoutLine(bool retainBlank): this(retainBlank, 0, new string[0])
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormatLayoutLine"/> class.
        /// </summary>
        /// <param name="retainBlank">if set to <c>true</c> [retain blank].</param>
        /// <param name="joinPrecedence">The join precedence.</param>
        /// <param name="lineElements">The line elements.</param>
        /// <exception cref="System.ArgumentNullException">lineElements</exception>
        public FormatLayoutLine(bool retainBlank, int joinPrecedence = 0, params string[] lineElements)
        {          
            // Checked before the precedence setter runs, so a null element array is reported ahead
            // of a negative precedence.
            if (lineElements == null)
            {
                throw new ArgumentNullException("lineElements");
            }
            // The elements are copied, so the caller's params array can be reused without changing
            // this line.
            _lineElements = new List<string>(lineElements);
            JoinPrecedence = joinPrecedence;
            IsRetainBlank = retainBlank;
        }

        #region public methods

        /// <summary>
        /// Gets a value indicating whether blank lines are retained.
        /// </summary>
        /// <value><c>true</c> if blank lines are retained; otherwise, <c>false</c>.</value>
        public bool IsRetainBlank
        {
            get; private set;
        }
       
        /// <summary>
        /// Gets a value indicating whether this instance is joinable.
        /// </summary>
        /// <value><c>true</c> if this instance is joinable.; otherwise, <c>false</c>.</value>
        public bool IsJoinable
        {
            get
            {
                // Only a positive precedence makes a line joinable; 0 is the default and means not
                // joinable, and negative values are rejected by the setter.
                return JoinPrecedence > 0;
            }
        }

        /// <summary>
        /// Gets the join precedence.
        /// </summary>
        /// <value>The join precedence.</value>
        public int JoinPrecedence
        {
            get
            {
                return _joinPrecedence;
            }
            private set
            {
                // Negative precedence is rejected with ArgumentOutOfRangeException, which leaves
                // the constructor that called it.
                if(value < 0)
                {
                    throw new ArgumentOutOfRangeException("value", "Join precedence must be greater or equal to zero.");
                }

                _joinPrecedence = value;
            }
        }

        /// <summary>
        /// Gets the line elements.
        /// </summary>
        /// <value>The line elements.</value>
        public ReadOnlyCollection<string> LineElements
        {
            get
            {
                return _lineElements.AsReadOnly();
            }
        }

        #endregion
    }
}
