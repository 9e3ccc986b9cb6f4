/*
 * Serves as the base for items placed on a layout line. Each item has a non-empty name and an
 * optional line index, both fixed at construction, and a meta character that can be changed.
 */
using System;
using Synonor.Drademex.Standardize.Model.Validator;

namespace Synonor.Drademex.Standardize.Model
{
    [Serializable]
    public abstract class LayoutItem : ModelBase
    {
        private int? _lineIndex;
        private string _name;
        private LayoutMetaCharacter _metaCharacter;

        /// <summary>
        /// Null or empty names throw ArgumentException; a name made only of whitespace is accepted.
        /// </summary>
        protected LayoutItem(string name, int? lineIndex)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Name is null or empty.", "name");
            }

            Name = name;
            LineIndex = lineIndex;
        }

        [Required]
        public string Name
        {
            get { return _name; }
            private set { _name = value; }
        }

        /// <summary>
        /// Null means no line index was given; it can only be set through the constructor.
        /// </summary>
        public int? LineIndex
        {
            get { return _lineIndex; }
            private set { _lineIndex = value; }
        }

        public LayoutMetaCharacter MetaCharacter
        {
            get { return _metaCharacter; }
            set { _metaCharacter = value; }
        }
    }
}
