using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Formatting
{
    /// <summary>
    /// Represent an implementation of a class represents a format layout component.
    /// </summary>
    internal class FormatLayout : IFormatLayout
    {
        #region private members

        /// <summary>
        /// List of format layout lines
        /// </summary>
        private List<IFormatLayoutLine> _layoutLines;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="FormatLayout"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="formatLayoutLines">The format layout lines.</param>
        /// <exception cref="System.ArgumentNullException">
        /// name
        /// or
        /// formatLayoutLines
        /// </exception>
        public FormatLayout(string name, IEnumerable<IFormatLayoutLine> formatLayoutLines)
        {
            // Whitespace-only names are rejected too, although the exception type is
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            if (formatLayoutLines == null)
            {
                throw new ArgumentNullException("formatLayoutLines");
            }

            Name = name;
            // The lines are copied into a new list, so later changes to the caller's sequence
            // don't affect the layout.
            _layoutLines = new List<IFormatLayoutLine>(formatLayoutLines);
        }

        #region public methods

        /// <summary>
        /// Gets the name of the layout.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get; private set;
        }

        /// <summary>
        /// Gets the layout lines.
        /// </summary>
        /// <value>The layout lines.</value>
        public ReadOnlyCollection<IFormatLayoutLine> FormatLayoutLines
        {
            get
            {
                return _layoutLines.AsReadOnly();
            }
        }

        /// <summary>
        /// Adds the layout line.
        /// </summary>
        /// <param name="formatLayoutLine">The format layout line.</param>
        /// <exception cref="System.ArgumentNullException">formatLayoutLine</exception>
        /// <exception cref="System.InvalidOperationException">Unable to add layout lines. Exceeded maximum amount layout lines.</exception>
        public void AddLayoutLine(IFormatLayoutLine formatLayoutLine)
        {
            if (formatLayoutLine == null)
            {
                throw new ArgumentNullException("formatLayoutLine");
            }

            // A layout holds at most 15 lines, the same as the session's largest allowed number of
            // lines. The constructor doesn't apply this cap, so a longer starting sequence is kept
            // as it is.
            if (_layoutLines.Count < 15)
            {
                _layoutLines.Add(formatLayoutLine);
                return;
            }

            throw new InvalidOperationException("Unable to add layout lines. Exceeded maximum amount layout lines.");
        }

        /// <summary>
        /// Add new layout line to the layout.
        /// </summary>
        /// <param name="retainBlank">if set to <c>true</c> [retain blank].</param>
        /// <param name="lineElements">Elements value.</param>
        /// <exception cref="System.ArgumentNullException">lineElements</exception>
        public void AddLayoutLine(bool retainBlank, params string[] lineElements)
        {
            // A plain line is a joinable line with precedence 0, which IsJoinable treats as not
            // joinable.
            AddJoinableLayoutLine(retainBlank, 0, lineElements);
        }

        /// <summary>
        /// Add joinable layout line to the layout.
        /// </summary>
        /// <param name="retainBlank">if set to <c>true</c> [retain blank].</param>
        /// <param name="joinPrecedence">The join precedence.</param>
        /// <param name="lineElements">Elements value.</param>
        /// <exception cref="System.ArgumentNullException">lineElements</exception>
        /// <exception cref="System.InvalidOperationException">Unable to add layout lines. Exceeded maximum amount layout lines.</exception>
        public void AddJoinableLayoutLine(bool retainBlank, int joinPrecedence, params string[] lineElements)
        {
            // A full layout throws here before the line is built, so an invalid lineElements or
            // precedence is only reported while there is still room.
            if (_layoutLines.Count < 15)
            {
                _layoutLines.Add(new FormatLayoutLine(retainBlank, joinPrecedence, lineElements));
                return;
            }

            throw new InvalidOperationException("Unable to add layout lines. Exceeded maximum amount layout lines.");
        }

        /// <summary>
        /// Add blank layout line
        /// </summary>
        /// <param name="retainBlank">If set to false, the entire line will not be formatted when there is a configured layout element
        /// that is empty on the input element list.</param>
        public void AddBlankLayoutLine(bool retainBlank)
        {
            if (_layoutLines.Count < 15)
            {
                // A blank line has no elements and precedence 0.
                _layoutLines.Add(new FormatLayoutLine(retainBlank));
                return;
            }

            throw new InvalidOperationException("Unable to add layout lines. Exceeded maximum amount layout lines.");
        }

        #endregion
    }
}
