/*
 * Defines a named layout made of an ordered list of LayoutLine objects. Lines can be given at
 * construction, copied from another layout, or appended later. The name can only be set at
 * construction, while the description stays writable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Synonor.Drademex.Standardize.Localization;
using Synonor.Drademex.Standardize.Model.Validator;
using Synonor.Drademex.Standardize.Properties;

namespace Synonor.Drademex.Standardize.Model
{
    [Serializable]
    public class LayoutFormat : ConfigurationModelBase
    {
        private string _name;
        private string _description;
        private List<LayoutLine> _layoutLines;

        public LayoutFormat()
            : this(string.Empty, string.Empty, null)
        {
        }

        /// <summary>
        /// PassThroughNonNull runs before each argument is read, so a null layout throws
        /// ArgumentNullException instead of NullReferenceException. The lines go into a new list,
        /// so adding lines to one layout does not change the other, but both share the same
        /// LayoutLine objects.
        /// </summary>
        public LayoutFormat(LayoutFormat layout)
            : this(PassThroughNonNull(layout).Name, PassThroughNonNull(layout).Description, PassThroughNonNull(layout).LayoutLines.ToArray())
        {
        }

        public LayoutFormat(string name, string description, params LayoutLine[] layoutLines)
        {      
            Name = name;
            Description = description;
            _layoutLines = new List<LayoutLine>();

            // A null params array is accepted here and gives an empty list, whereas AddLayoutLines
            // throws on null.
            if (layoutLines != null)
            {
                _layoutLines.AddRange(layoutLines);
            }
        }

        [Required]
        public string Name
        {
            get { return _name; }
            private set { _name = value; }
        }

        [Length(0, 500)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public ReadOnlyCollection<LayoutLine> LayoutLines
        {
            // Wraps the live list each time, so a returned view reflects lines added later.
            get { return new ReadOnlyCollection<LayoutLine>(_layoutLines); }
        }

        public void AddLayoutLines(params LayoutLine[] layoutLines)
        {
            if (layoutLines == null)
            {
                throw new ArgumentNullException("layoutLines");
            }

            _layoutLines.AddRange(layoutLines);
        }

        /// <summary>
        /// Exists because a chained constructor call cannot contain statements; the null check has
        /// to happen inside an expression.
        /// </summary>
        private static LayoutFormat PassThroughNonNull(LayoutFormat layout)
        {
            if (layout == null)
            {
                throw new ArgumentNullException("layout");
            }

            return layout;
        }
    }
}
