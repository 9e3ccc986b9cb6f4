using System;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Entity class for the Pattern token.
    /// </summary>
    [Serializable]
    public class PatternToken : PatternItem
    {
        /// <summary>
        /// Index of the match line.
        /// </summary>
        private int _matchLineIndex;

        /// <summary>
        /// Index of the match position.
        /// </summary>
        private int _matchPositionIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="PatternToken"/> class.
        /// </summary>
        /// <param name="name">The _pattern item name.</param>
        /// <param name="patternValue">The _pattern value.</param>
        public PatternToken(string name, string patternValue)
            : base(name, patternValue)
        {
        }

        /// <summary>
        /// Gets or sets the index of the match line.
        /// </summary>
        /// <value>The index of the line.</value>
        public int MatchLineIndex
        {
            get
            {
                return _matchLineIndex;
            }
            // Both indexes start at 0 and are never range-checked here.
            set
            {
                _matchLineIndex = value;
            }
        }

        /// <summary>
        /// Gets or sets the index of the match position.
        /// </summary>
        /// <value>The index of the position.</value>
        public int MatchPositionIndex
        {
            get
            {
                return _matchPositionIndex;
            }
            // The index is stored as given, with no check against the line length.
            set
            {
                _matchPositionIndex = value;
            }
        }
    }
}
