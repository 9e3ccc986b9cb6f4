/*
 * Holds one LineContextRule per line number, with line numbers starting at 1, plus a Key assigned
 * by InitialLineContextContainer. The rules sit in a private dictionary copied from the
 * constructor argument. Callers see them only as a read-only view and change them only through the
 * add, update and remove methods, each of which rejects line number 0. Group is not stored but
 * counts the rules.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Synonor.Drademex.Standardize.Model.Validator;

namespace Synonor.Drademex.Standardize.Model
{
    [Serializable]
    public class InitialLineContext : ConfigurationModelBase
    {
        private Dictionary<uint, LineContextRule> _lineContextRules;
        private string _key;

        public InitialLineContext()
            : this(new Dictionary<uint, LineContextRule>())
        {
        }

        [CLSCompliant(false)]
        public InitialLineContext(IDictionary<uint, LineContextRule> lineContextRules)
        {
            if (lineContextRules == null)
            {
                throw new ArgumentNullException(nameof(lineContextRules), "Line Context Rules is null.");
            }

            // Copying means later changes to the caller's dictionary do not reach this context.
            _lineContextRules = new Dictionary<uint, LineContextRule>(lineContextRules);
        }

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        /// <summary>
        /// Derived from the rule count and annotated with a range of 1 to 10, so a context with no
        /// rules or with more than ten falls outside it.
        /// </summary>
        [Required]
        [Range(1, 10)]
        [CLSCompliant(false)]
        public uint Group
        {
            get { return Convert.ToUInt32(LineContextRules.Count); }
        }

        [CLSCompliant(false)]
        public ReadOnlyDictionary<uint, LineContextRule> LineContextRules
        {
            // A new wrapper on each call over the live dictionary: later additions show through
            // it, but callers cannot change it.
            get { return new ReadOnlyDictionary<uint, LineContextRule>(_lineContextRules); }
        }

        [CLSCompliant(false)]
        public void AddLineContext(uint lineNumber, LineContextRule lineContextRule)
        {
            if (lineNumber == 0)
            {
                throw new ArgumentException("Line Number must be greater than 0.", nameof(lineNumber));
            }

            if (lineContextRule == null)
            {
                throw new ArgumentNullException(nameof(lineContextRule), "Line context rule is null.");
            }

            // Dictionary.Add throws ArgumentException if the line number already has a rule;
            // UpdateLineContext replaces or inserts instead.
            _lineContextRules.Add(lineNumber, lineContextRule);
        }

        [CLSCompliant(false)]
        public void UpdateLineContext(uint lineNumber, LineContextRule lineContextRule)
        {
            if (lineNumber == 0)
            {
                throw new ArgumentException("Line Number must be greater than 0.", nameof(lineNumber));
            }

            if (lineContextRule == null)
            {
                throw new ArgumentNullException(nameof(lineContextRule), "Line context rule is null.");
            }

            _lineContextRules[lineNumber] = lineContextRule;
        }

        [CLSCompliant(false)]
        public void RemoveLineContext(uint lineNumber)
        {
            if (lineNumber == 0)
            {
                throw new ArgumentException("Line Number must be greater than 0.", nameof(lineNumber));
            }

            // Removing a line number that has no rule does nothing.
            _lineContextRules.Remove(lineNumber);
        }
    }
}
