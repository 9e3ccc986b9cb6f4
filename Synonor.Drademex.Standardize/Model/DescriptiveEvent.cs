/*
 * Records an event with a severity, a trimmed description and a number. The parameterless
 * constructor defaults the severity to Error.
 */
using System;
using Synonor.Drademex.Standardize.Model.Validator;
using Synonor.Drademex.Standardize.Properties;

namespace Synonor.Drademex.Standardize.Model
{
    [Serializable]
    public class DescriptiveEvent : ModelBase
    {
        private uint _number;
        private string _description;
        private DescriptiveEventSeverity _severity;

        /// <summary>
        /// The default is an Error with an empty description.
        /// </summary>
        public DescriptiveEvent()
            : this(DescriptiveEventSeverity.Error, string.Empty)
        {
        }

        public DescriptiveEvent(DescriptiveEventSeverity severity, string description)
        {
            Severity = severity;
            Description = description;
        }

        /// <summary>
        /// Not set by any constructor, so it starts at 0.
        /// </summary>
        [CLSCompliant(false)]
        public uint Number
        {
            get { return _number; }
            set { _number = value; }
        }

        public DescriptiveEventSeverity Severity
        {
            get { return _severity; }
            set { _severity = value; }
        }

        [Required]
        [Length(0, 140)]
        public string Description
        {
            get { return _description; }
            // Trims surrounding whitespace, so "  bad row " is stored as "bad row"; input that is
            // null, empty or only whitespace ends up as string.Empty.
            set { _description = string.IsNullOrEmpty(value) ? string.Empty : value.Trim(); }
        }
    }
}
