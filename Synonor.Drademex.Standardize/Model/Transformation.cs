using Synonor.Drademex.Standardize.Model.Validator;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Represents Transformation model.
    /// </summary>
    [Serializable]
    public class Transformation : ModelBase
    {
        /// <summary>
        /// Key is not set by the array constructor; only the copy constructor assigns it, so new
        /// instances start with a null key.
        /// </summary>
        private string _key;
        private string _matchPattern;
        private string _displayPattern;
        private string _description;
        private int _executionOrder;
        private TransformType _transformType;

        private List<PatternLine> _matchLines;
        private List<Dictionary<string, PatternLine>> _outputLines;
        private List<uint> _eventNumbers;

        /// <summary>
        /// Initializes a new transformation.
        /// </summary>
        public Transformation() : this(new PatternLine[0], new Dictionary<string, PatternLine>[0], TransformType.Default, string.Empty, 0) 
        {
        }

        /// <summary>
        /// Initializes transformation by the specifying data from existing transformation.
        /// </summary>
        /// <param name="transformation">Specifies the transformation which data to be copied from.</param>
        public Transformation(Transformation transformation)
            : this(
                PassThroughNonNull(transformation).MatchLines.ToArray(),
                PassThroughNonNull(transformation).OutputLines.ToArray(),
                PassThroughNonNull(transformation).TransformType,
                PassThroughNonNull(transformation).Description,
                PassThroughNonNull(transformation).ExecutionOrder)
        {
            // Unreachable in practice, because PassThroughNonNull in the chained call already
            // throws for null; kept so the check is visible in this body.
            if (transformation == null)
            {
                throw new ArgumentNullException("transformation");
            }

            Key = transformation.Key;

            // Event numbers are copied after the chained constructor has created an empty list for
            // them.
            _eventNumbers.AddRange(transformation.EventNumbers);
        }

        /// <summary>
        /// Initializes a new instance of Transformation with match lines, output lines, transform type, description, and execution order.
        /// </summary>
        /// <param name="matchLines">Specifies the match lines.</param>
        /// <param name="outputLines">Specifies the output lines.</param>
        /// <param name="transformType">Specifies the transform type.</param>
        /// <param name="description">Specifies the description.</param>
        /// <param name="executionOrder">Specifies the zero-based execution order.</param>
        public Transformation(
            PatternLine[] matchLines,
            Dictionary<string, PatternLine>[] outputLines, 
            TransformType transformType, 
            string description, 
            int executionOrder)
        {
            if (matchLines == null)
            {
                throw new ArgumentNullException("matchLines");
            }

            if (outputLines == null)
            {
                throw new ArgumentNullException("outputLines");
            }

            _eventNumbers = new List<uint>();

            // The caller's arrays are copied into new lists, so later changes to those arrays do
            // not reach this instance.
            _matchLines = new List<PatternLine>(matchLines);
            // Both patterns are derived from the match lines and must be rebuilt whenever the
            // lines change, as AddMatchLine does.
            _matchPattern = PatternUtility.BuildMatchPatternForRegex(_matchLines);
            _displayPattern = PatternUtility.BuildMatchPatternForDisplay(_matchLines);
            _outputLines = new List<Dictionary<string, PatternLine>>(outputLines);
            _transformType = transformType;
            // Goes through the setter so null becomes an empty string and other values are
            // trimmed.
            Description = description;
            _executionOrder = executionOrder;
        }

        /// <summary>
        /// Gets or sets transformation key.
        /// </summary>
        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
            }
        }

        /// <summary>
        /// Gets or sets transform type.
        /// </summary>
        public TransformType TransformType
        {
            get
            {
                return _transformType;
            }
            set
            {
                _transformType = value;
            }
        }

        /// <summary>
        /// Gets match lines.
        /// </summary>
        public ReadOnlyCollection<PatternLine> MatchLines
        {
            get
            {
                // A fresh read-only wrapper on each call; it reflects later additions but cannot
                // be used to modify the list.
                return new ReadOnlyCollection<PatternLine>(_matchLines);
            }
        }

        /// <summary>
        /// Gets output lines.
        /// </summary>
        public ReadOnlyCollection<Dictionary<string, PatternLine>> OutputLines
        {
            get
            {
                return new ReadOnlyCollection<Dictionary<string, PatternLine>>(_outputLines);
            }
        }

        /// <summary>
        /// Gets Transformation match pattern.
        /// </summary>
        [Required]
        public string MatchPattern
        {
            get
            {
                return _matchPattern;
            }
        }

        /// <summary>
        /// Gets transformation match pattern to be displayed in the UI.
        /// </summary>
        public string DisplayPattern
        {
            get
            {
                return _displayPattern;
            }
        }

        /// <summary>
        /// Gets or sets the Transformation's description.
        /// </summary>
        [Length(0, 500)]
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                // Null and empty both become string.Empty, and surrounding whitespace is removed,
                // e.g. "  Rule A " becomes "Rule A". The Length(0, 500) check applies to the
                // trimmed value.
                _description = string.IsNullOrEmpty(value) ? string.Empty : value.Trim();
            }
        }

        /// <summary>
        /// Gets or set the Transformation's execution order.
        /// </summary>
        public int ExecutionOrder
        {
            get
            {
                return _executionOrder;
            }
            set
            {
                _executionOrder = value;
            }
        }

        /// <summary>
        /// Gets event numbers.
        /// </summary>
        [CLSCompliant(false)]
        public ReadOnlyCollection<uint> EventNumbers
        {
            get { return _eventNumbers.AsReadOnly(); }
        }

        /// <summary>
        /// Adds event number.
        /// </summary>
        /// <param name="eventNumber">Specifies the EventNumber.</param>
        [CLSCompliant(false)]
        public void AddEventNumber(uint eventNumber)
        {
            _eventNumbers.Add(eventNumber);
        }

        /// <summary>
        /// Removes event number.
        /// </summary>
        /// <param name="eventNumber">Specifies the EventNumber.</param>
        [CLSCompliant(false)]
        public void RemoveEventNumber(uint eventNumber)
        {
            // Removes only the first matching occurrence; duplicates added through AddEventNumber
            // remain.
            _eventNumbers.Remove(eventNumber);
        }

        /// <summary>
        /// Adds output line.
        /// </summary>
        /// <param name="outputLine">Specifies the output to be added.</param>
        public void AddOutputLine(Dictionary<string, PatternLine> outputLine)
        {
            if (outputLine == null)
            {
                throw new ArgumentNullException("outputLine");
            }

            // Adding an output line does not touch the match or display pattern, which depend only
            // on match lines.
            _outputLines.Add(outputLine);
        }

        /// <summary>
        /// Adds match line.
        /// </summary>
        /// <param name="matchLine">Specifies the match line to be added.</param>
        public void AddMatchLine(PatternLine matchLine)
        {
            if (matchLine == null)
            {
                throw new ArgumentNullException("matchLine");
            }

            _matchLines.Add(matchLine);

            // Patterns are rebuilt from the full list after every addition so MatchPattern stays
            // in step with MatchLines.
            _displayPattern = PatternUtility.BuildMatchPatternForDisplay(_matchLines);
            _matchPattern = PatternUtility.BuildMatchPatternForRegex(_matchLines);
        }

        /// <summary>
        /// Gets match line index containing the output pattern item.
        /// </summary>
        /// <param name="outputPatternItem">Specifies the output pattern item.</param>
        public int GetMatchLineIndex(PatternItem outputPatternItem)
        {
            // Returns the index of the first match line holding an item with the same captured
            // group name. When none matches, the result equals the number of match lines, e.g. 3
            // for three lines, which is not a valid index.
            int i = 0;

            foreach (PatternLine matchLine in _matchLines)
            {
                if (matchLine.Items.Any(item => item.RegexCapturedGroupName == outputPatternItem.RegexCapturedGroupName))
                {
                    return i;
                }

                i++;
            }

            return i;
        }

        /// <summary>
        /// Lets the copy constructor check its argument inside the chained this(...) call, before
        /// any member of a null instance is read.
        /// </summary>
        private static Transformation PassThroughNonNull(Transformation transformation)
        {
            if (transformation == null)
            {
                throw new ArgumentNullException("transformation");
            }

            return transformation;
        }
    }
}
