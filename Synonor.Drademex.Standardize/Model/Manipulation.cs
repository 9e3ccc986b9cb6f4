using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Synonor.Drademex.Standardize.Model.Validator;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Represents a manipulation.
    /// </summary>
    [Serializable]
    public class Manipulation : ModelBase
    {
        private string _key;
        private string _matchPattern;
        private string _displayPattern;
        private string _description;
        private int _executionOrder;        
        private List<PatternLine> _matchLines;
        private List<PatternLine> _outputLines;
        private List<uint> _eventNumbers;

        /// <summary>
        /// Initializes a new instance of the <see cref="Manipulation"/> class.
        /// </summary>
        /// <param name="manipulation">The manipulation.</param>
        /// <exception cref="ArgumentNullException">Argument exception is thrown when <paramref name="manipulation"/> is <c>null</c>.</exception>
        public Manipulation(Manipulation manipulation)
            : this(PassThroughNonNull(manipulation).MatchLines.ToArray(), PassThroughNonNull(manipulation).OutputLines.ToArray(), PassThroughNonNull(manipulation).Description, PassThroughNonNull(manipulation).ExecutionOrder)
        {
            if (manipulation == null)
            {
                throw new ArgumentNullException("manipulation");
            }

            this.Key = manipulation.Key;
            // Copies the key and the event numbers as well, which the chained constructor leaves
            // empty.
            this._eventNumbers.AddRange(manipulation.EventNumbers);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Manipulation"/> class.
        /// </summary>
        public Manipulation()
            : this(new PatternLine[0], new PatternLine[0], string.Empty, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Manipulation"/> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="eventNumbers">The event numbers.</param>
        /// <param name="matchLines">The match lines.</param>
        /// <param name="outputLines">The output lines.</param>
        /// <param name="description">The description.</param>
        /// <param name="executionOrder">The execution order.</param>
        [CLSCompliant(false)]
        public Manipulation(string key, ReadOnlyCollection<uint> eventNumbers, PatternLine[] matchLines, PatternLine[] outputLines, string description, int executionOrder)
            : this(matchLines, outputLines, description, executionOrder)
        {
            if (eventNumbers == null)
            {
                throw new ArgumentNullException("eventNumbers");
            }

            this.Key = key;
            this._eventNumbers.AddRange(eventNumbers);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Manipulation"/> class.
        /// </summary>
        /// <param name="matchLines">The match lines.</param>
        /// <param name="outputLines">The output lines.</param>
        /// <param name="description">The description.</param>
        /// <param name="executionOrder">The execution order.</param>
        /// <exception cref="ArgumentNullException">Argument exception is thrown when <paramref name="matchLines"/> or <paramref name="outputLines"/> is <c>null</c> .</exception>        
        public Manipulation(PatternLine[] matchLines, PatternLine[] outputLines, string description, int executionOrder)
        {
            if (matchLines == null)
            {
                throw new ArgumentNullException("matchLines");
            }
            if (outputLines == null)
            {
                throw new ArgumentNullException("outputLines");
            }

            // The regex and display patterns are derived from the match lines here, and again only
            // in AddMatchLine. Setting MatchPattern directly overrides the derived value until the
            // next AddMatchLine.
            this._eventNumbers = new List<uint>();
            this._matchLines = new List<PatternLine>(matchLines);
            this._matchPattern = PatternUtility.BuildMatchPatternForRegex(this._matchLines);
            this._displayPattern = PatternUtility.BuildMatchPatternForDisplay(this._matchLines);
            this._outputLines = new List<PatternLine>(outputLines);
            this.Description = description;
            this._executionOrder = executionOrder;
        }
        
        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>The <see cref="System.String"/> value containing the key of <see cref="Manipulation"/>.</value>
        public string Key
        {
            get
            {
                return this._key;
            }            
            set
            {
                this._key = value;
            }
        }

        /// <summary>
        /// Gets the output lines.
        /// </summary>
        /// <value>The output lines.</value>
        public ReadOnlyCollection<PatternLine> OutputLines
        {
            get
            {
                return new ReadOnlyCollection<PatternLine>(this._outputLines);
            }
        }
        
        /// <summary>
        /// Gets the match lines.
        /// </summary>
        /// <value>The match lines.</value>
        public ReadOnlyCollection<PatternLine> MatchLines
        {
            get
            {
                return new ReadOnlyCollection<PatternLine>(this._matchLines);
            }
        }

        /// <summary>
        /// Gets or sets the match pattern.
        /// </summary>
        /// <value>The <see cref="System.String"/> value containing the match pattern of <see cref="Manipulation"/>.</value>
        [Required]
        public string MatchPattern
        {
            get
            {
                return this._matchPattern;
            }
            set
            {
                this._matchPattern = value;
            }
        }

        /// <summary>
        /// Gets the display pattern.
        /// </summary>
        /// <value>The display pattern.</value>
        public string DisplayPattern
        {
            get
            {
                return this._displayPattern;
            }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The <see cref="System.String"/> value containing the description of <see cref="Manipulation"/>.</value>
        [Length(0, 500)]
        public string Description
        {
            get
            {                
                return this._description;
            }            
            set
            {
                // Null becomes empty and other values are trimmed, so Description is never null.
                this._description = string.IsNullOrEmpty(value) ? string.Empty : value.Trim();
            }
        }

        /// <summary>
        /// Gets or sets the execution order.
        /// </summary>
        /// <value>The <see cref="System.Int32"/> value containing the execution order of <see cref="Manipulation"/>.</value>
        public int ExecutionOrder
        {
            get
            {
                return this._executionOrder;
            }
            set
            {
                this._executionOrder = value;
            }
        }

        /// <summary>
        /// Gets the event numbers.
        /// </summary>
        /// <value>The event numbers.</value>
        [CLSCompliant(false)]
        public ReadOnlyCollection<uint> EventNumbers
        {
            get
            {
                return this._eventNumbers.AsReadOnly();
            }
        }

        /// <summary>
        /// Adds the event number.
        /// </summary>
        /// <param name="eventNumber">The event number.</param>
        [CLSCompliant(false)]
        public void AddEventNumber(uint eventNumber)
        {
            this._eventNumbers.Add(eventNumber);
        }

        /// <summary>
        /// Removes the event number.
        /// </summary>
        /// <param name="eventNumber">The event number.</param>
        [CLSCompliant(false)]
        public void RemoveEventNumber(uint eventNumber)
        {
            this._eventNumbers.Remove(eventNumber);
        }

        /// <summary>
        /// Adds the output line.
        /// </summary>
        /// <param name="outputLine">The output line.</param>
        /// <exception cref="ArgumentNullException">Argument exception is thrown when outputLine is null.</exception>
        public void AddOutputLine(PatternLine outputLine)
        {
            if (outputLine == null)
            {
                throw new ArgumentNullException("outputLine");
            }

            this._outputLines.Add(outputLine);
        }

        /// <summary>
        /// Adds the match line.
        /// </summary>
        /// <param name="matchLine">The match line.</param>
        /// <exception cref="ArgumentNullException">Argument exception is thrown when matchLine is null.</exception>
        public void AddMatchLine(PatternLine matchLine)
        {
            if (matchLine == null)
            {
                throw new ArgumentNullException("matchLine");
            }

            this._matchLines.Add(matchLine);
            this._matchPattern = PatternUtility.BuildMatchPatternForRegex(this._matchLines);
            // Both derived patterns are rebuilt after each added line so they stay in step with
            // the match lines.
            this._displayPattern = PatternUtility.BuildMatchPatternForDisplay(this._matchLines);
        }

        /// <summary>
        /// Clears the match lines.
        /// </summary>
        public void ClearMatchLines()
        {
            // Only the lines are cleared. MatchPattern and DisplayPattern keep the text built from
            // the old lines.
            this._matchLines.Clear();
        }

        /// <summary>
        /// Clears the output lines.
        /// </summary>
        public void ClearOutputLines()
        {
            this._outputLines.Clear();
        }

        /// <summary>
        /// Gets the match line index.
        /// </summary>
        /// <param name="outputPatternItem">The output pattern item.</param>
        /// <returns>The <see cref="System.Int32"/> value containing the match line index.</returns>
        public int GetMatchLineIndex(PatternItem outputPatternItem)
        {
            // Returns the position of the first match line that holds an item with the same
            // captured group name. When no line has it, the result equals the number of match
            // lines.
            int linePosition = 0;
            foreach (PatternLine matchLine in this._matchLines)
            {
                if (matchLine.Items.Any(i => i.RegexCapturedGroupName == outputPatternItem.RegexCapturedGroupName))
                {
                    return linePosition;
                }

                linePosition++;
            }

            return linePosition;
        }

        /// <summary>
        /// Checks whether the given manipulation is null.
        /// </summary>
        /// <param name="manipulation">The manipulation.</param>
        /// <returns>The <see cref="Manipulation"/> instance when it is not <c>null</c>.</returns>
        /// <exception cref="ArgumentNullException">Argument exception is thrown when <paramref name="manipulation"/> is <c>null</c>.</exception>
        private static Manipulation PassThroughNonNull(Manipulation manipulation)
        {
            if (manipulation == null)
            {
                throw new ArgumentNullException("manipulation");
            }

            return manipulation;
        }
    }
}
