using System;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Entity class for the Pattern item.
    /// </summary>
    [Serializable]
    public abstract class PatternItem : ModelBase
    {
        /// <summary>
        /// Pattern name.
        /// </summary>
        private string _name;

        /// <summary>
        /// Cptured group name.
        /// </summary>
        private string _capturedGroupName;

        /// <summary>
        /// Pattern value.
        /// </summary>
        private string _patternValue;

        /// <summary>
        /// The meta character.
        /// </summary>
        private PatternMetaCharacter? _metaCharacter;

        /// <summary>
        /// Initializes a new instance of the <see cref="PatternItem"/> class.
        /// </summary>
        /// <param name="name">The _pattern item name.</param>
        /// <param name="patternValue">The _pattern value.</param>
        protected PatternItem(string name, string patternValue)
        {
            // Name and pattern value are fixed at construction; only the captured group name and
            // meta character can change later.
            _name = name;
            _patternValue = patternValue;
        }

        /// <summary>
        /// Gets the _pattern item name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Gets the _pattern value.
        /// </summary>
        /// <value>The _pattern value.</value>
        public string PatternValue
        {
            get
            {
                return _patternValue;
            }
        }

        /// <summary>
        /// Gets or sets the name of the captured group list.
        /// </summary>
        /// <value>The name of the captured group list.</value>
        public string RegexCapturedGroupName
        {
            get
            {
                return _capturedGroupName;
            }
            // This stays null until it is set; nothing in this class gives it a value.
            set
            {
                _capturedGroupName = value;
            }
        }

        /// <summary>
        /// Gets or sets the meta character.
        /// </summary>
        /// <value>The meta character.</value>
        public PatternMetaCharacter? MetaCharacter
        {
            get
            {
                return _metaCharacter;
            }
            // Null means the item has no meta character.
            set
            {
                _metaCharacter = value;
            }
        }
    }
}
