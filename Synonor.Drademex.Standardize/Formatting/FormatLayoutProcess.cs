/*
 * Picks a layout for the input's country and fits the input's element values into a limited number
 * of lines of limited width. DoExecute chooses a country configuration, falling back to the one
 * keyed @GLOBAL@, and RetrieveFormatLayout picks a nominated or default layout from it.
 * ApplyLayout then builds one line per layout line, truncates over-wide lines, merges joinable
 * lines while there are too many, and writes what remains into the work-in-progress. Each
 * deviation is recorded as an event through the base class, and the debug text buffered in
 * _logHelper is written out by PostExecute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace Synonor.Drademex.Standardize.Formatting
{
    internal class FormatLayoutProcess : FormatProcessBase
    {
        #region Private Static Fields

        private static readonly ILog _log = LogManager.GetLogger(typeof(FormatLayoutProcess));

        #endregion

        #region Private Constants

        /// <summary>
        /// Placed between element values inside a line, and between two lines when they are joined.
        /// </summary>
        private const string WordSeparator = " ";

        #endregion

        #region Private Fields

        /// <summary>
        /// Case-insensitive copies of the resource maps, rebuilt by every DoExecute, so country and
        /// layout-name lookups ignore letter case.
        /// </summary>
        private Dictionary<string, IFormatConfiguration> _formatConfiguration;
        private Dictionary<string, string> _layoutNominations;
        /// <summary>
        /// Buffers this instance's debug text until PostExecute flushes it, so one instance's log
        /// covers one run.
        /// </summary>
        private LogHelper _logHelper = new LogHelper(typeof(FormatLayoutProcess), _log);

        #endregion

        #region Internal Methods

        internal override IFormatWorkInProgress DoExecute(IFormatResource nonContextResource, IFormatInput formatInput, IFormatWorkInProgress workInProgress)
        {
            _logHelper.AppendTaskHeader("Begin Process");

            // With no configurations, neither the country nor the global fallback can be found, so
            // the run stops before any event is recorded.
            if (nonContextResource.FormatConfigurations.Count == 0)
            {
                throw new FormatOperationException("Failed to locate any layout format configurations.");
            }

            // Copying with an OrdinalIgnoreCase comparer throws ArgumentException if the source
            // holds two keys that differ only in case.
            _formatConfiguration = new Dictionary<string, IFormatConfiguration>(nonContextResource.FormatConfigurations, StringComparer.OrdinalIgnoreCase);
            _layoutNominations = new Dictionary<string, string>(nonContextResource.LayoutNominations, StringComparer.OrdinalIgnoreCase);

            bool isLayoutInitLocalized = false;
            IFormatConfiguration selectedLayoutCountry = null;
            // An empty country, or one with no configuration, records FormattingDataUnderGlobal
            // and uses the @GLOBAL@ configuration; if that key is missing too, the run fails after
            // the event was already recorded.
            if (string.IsNullOrEmpty(formatInput.LayoutCountry) ||
                !_formatConfiguration.TryGetValue(formatInput.LayoutCountry, out selectedLayoutCountry))
            {
                _logHelper.AppendLine("No layout exists for this country, formatting data under global context.");
                _logHelper.AppendEventNumber(EventType.FormattingDataUnderGlobal);
                AddEvent(EventType.FormattingDataUnderGlobal, nonContextResource, workInProgress, formatInput);

                isLayoutInitLocalized = false;
                if (!_formatConfiguration.TryGetValue("@GLOBAL@", out selectedLayoutCountry))
                {
                    throw new FormatOperationException(Standardize.Properties.Resources.GlobalLayoutNotFoundMessage);
                }
            }
            else
            {
                _logHelper.AppendLineFormat("Layout exists for this country \"{0}\".", formatInput.LayoutCountry);
                isLayoutInitLocalized = true;
            }

            // isLayoutInitLocalized only chooses which message RetrieveFormatLayout throws when no
            // layout is found.
            IFormatLayout selectedLayoutName = RetrieveFormatLayout(selectedLayoutCountry, isLayoutInitLocalized);
            ApplyLayout(nonContextResource, formatInput, workInProgress, selectedLayoutName);

            return workInProgress;
        }

        internal override void PostExecute(IFormatResource nonContextResource, IFormatInput formatInput, IFormatWorkInProgress workInProgress)
        {
            // Writes the whole buffered debug text for this run as one log entry and clears the
            // buffer.
            _logHelper.SaveLog();
            base.PostExecute(nonContextResource, formatInput, workInProgress);
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Pairs each layout line with its zero-based position; that position becomes the key of
        /// the retrieved line and the identity used when joining.
        /// </summary>
        private static List<IndexedLayoutLine> GetIndexedLayoutLines(IFormatLayout layout)
        {
            List<IndexedLayoutLine> result = new List<IndexedLayoutLine>();
            for (int i = 0; i < layout.FormatLayoutLines.Count(); i++)
            {
                result.Add(new IndexedLayoutLine(i, layout.FormatLayoutLines.ElementAt(i)));
            }
            return result;
        }

        #endregion

        #region Private Methods

        private IFormatLayout RetrieveFormatLayout(IFormatConfiguration formatConfiguration, bool isConfigLocalized)
        {
            // Stays empty when the nomination map is empty, so the default layout is used; a
            // failed TryGetValue sets it to null, which the IsNullOrEmpty check treats the same
            // way.
            string layoutNomination = string.Empty;
            if (_layoutNominations.Count > 0 &&
                !_layoutNominations.TryGetValue(formatConfiguration.LayoutCountry, out layoutNomination))
            {
                _layoutNominations.TryGetValue("@ALL@", out layoutNomination);
            }

            IFormatLayout selectedLayout = null;
            if (string.IsNullOrEmpty(layoutNomination))
            {
                _logHelper.AppendLine("No layout nomination found for this country, default layout is used.");
                // A blank DefaultLayoutName leaves selectedLayout null, which ends in the
                // exception below.
                if (!string.IsNullOrEmpty(formatConfiguration.DefaultLayoutName))
                {
                    selectedLayout = formatConfiguration.FormatLayouts.FirstOrDefault(x =>
                        x.Name.Equals(formatConfiguration.DefaultLayoutName, StringComparison.OrdinalIgnoreCase));
                }
                if (selectedLayout == null)
                {
                    if (isConfigLocalized) // Local Configuration
                    {
                        throw new FormatOperationException(Standardize.Properties.Resources.LocalDefaultLayoutNotFoundMessage);
                    }
                    else // Global Configuration
                    {
                        throw new FormatOperationException(Standardize.Properties.Resources.GlobalDefaultLayoutNotFoundMessage);
                    }
                }
            }
            else // Use the nominated layout.
            {
                _logHelper.AppendLineFormat("Nominated layout: {0}", layoutNomination);
                selectedLayout = formatConfiguration.FormatLayouts.FirstOrDefault(x => x.Name.Equals(layoutNomination, StringComparison.OrdinalIgnoreCase));
                if (selectedLayout == null)
                {
                    if (isConfigLocalized)
                    {
                        throw new FormatOperationException(Standardize.Properties.Resources.NominatedLocalLayoutNotFoundMessage);
                    }
                    else
                    {
                        throw new FormatOperationException(Standardize.Properties.Resources.NominatedGlobalLayoutNotFoundMessage);
                    }
                }
            }
            return selectedLayout;
        }

        /// <summary>
        /// NumberOfLine is the maximum line count and Length the maximum characters per line.
        /// Truncating before joining matters: every line is then within width, and joining refuses
        /// any combination over the width, so no step can produce an over-wide line.
        /// </summary>
        private void ApplyLayout(IFormatResource nonContextResource, IFormatInput formatInput, IFormatWorkInProgress workInProgress, IFormatLayout layout)
        {
            _logHelper.AppendTaskHeader("Applying Layout");

            List<IndexedLayoutLine> layoutLines = GetIndexedLayoutLines(layout);
            int layoutLineLimit = nonContextResource.NumberOfLine;
            int layoutWidth = nonContextResource.Length;

            _logHelper.AppendLineFormat("Number of Lines: {0}, Maximum Line Length: {1}", layoutLineLimit, layoutWidth);

            Dictionary<int, string> allLines = RetrieveLines(formatInput, layoutLines);
            // Output with no lines, or only retained blank lines, is flagged but still processed.
            if (allLines.Count == 0 || allLines.Values.ToList().TrueForAll(x => string.IsNullOrEmpty(x)))
            {
                _logHelper.AppendEventNumber(EventType.OutputLinesIsEmpty);
                AddEvent(EventType.OutputLinesIsEmpty, nonContextResource, workInProgress, formatInput);
            }

            // Truncates lines exceeding width limit.
            if (TryTruncateLines(layoutWidth, allLines))
            {
                _logHelper.AppendEventNumber(EventType.OutputLinesTruncated);
                AddEvent(EventType.OutputLinesTruncated, nonContextResource, workInProgress, formatInput);
            }

            // Joins line when number of lines exceed line limit.
            if (TryJoinLines(layoutWidth, layoutLineLimit, allLines, layoutLines))
            {
                _logHelper.AppendEventNumber(EventType.OutputLinesJoined);
                AddEvent(EventType.OutputLinesJoined, nonContextResource, workInProgress, formatInput);
            }

            // Joining can leave too many lines, for example when no combination fits the width;
            // the surplus is flagged here and dropped by the copy loop.
            if (allLines.Count > layoutLineLimit)
            {
                _logHelper.AppendEventNumber(EventType.OutputLinesExceedDimension);
                AddEvent(EventType.OutputLinesExceedDimension, nonContextResource, workInProgress, formatInput);
            }

            for (int i = 0; i < layoutLineLimit && i < allLines.Count; i++)
            {
                workInProgress.AddOrUpdateFormattedLine(i, allLines.ElementAt(i).Value);
            }

            workInProgress.AppliedLayout = layout.Name;
        }

        /// <summary>
        /// Joins each layout line's present, non-whitespace element values, trimmed, with single
        /// spaces, so " 12 Main " and "St" give "12 Main St". A line with no content is kept as an
        /// empty string only when IsRetainBlank is set; otherwise its key is absent, leaving gaps.
        /// </summary>
        private Dictionary<int, string> RetrieveLines(IFormatInput formatInput, List<IndexedLayoutLine> indexedLines)
        {
            _logHelper.AppendLine();
            _logHelper.AppendLine("Lines Retrieved:");

            Dictionary<int, string> result = new Dictionary<int, string>();
            List<string> contentInLine = new List<string>();

            foreach (var indexedLayout in indexedLines)
            {
                int key = indexedLayout.Index;
                IFormatLayoutLine layout = indexedLayout.LayoutLine;

                foreach (string formattingGroupId in layout.LineElements)
                {
                    Element element;
                    if (formatInput.TryGetElement(formattingGroupId, out element) && !string.IsNullOrWhiteSpace(element.Value))
                    {
                        contentInLine.Add(element.Value.Trim());
                    }
                }

                string content = string.Empty;
                if (contentInLine.Count > 0)
                {
                    content = string.Join(WordSeparator, contentInLine).Trim();
                }
                else if (!layout.IsRetainBlank)
                {
                    // Skipping bypasses the Clear below, which is harmless because the list is
                    // empty whenever its count is zero.
                    continue;
                }

                result.Add(key, content);
                _logHelper.AppendLineFormat(" Line {0}: \"{1}\"", key, content);
                contentInLine.Clear();
            }
            return result;
        }

        /// <summary>
        /// Cuts each line longer than widthLimit to its first widthLimit characters; with
        /// widthLimit 5, "ABCDEFG" becomes "ABCDE". Keys are collected into a list first because
        /// the dictionary cannot be changed while the query enumerates it.
        /// </summary>
        private bool TryTruncateLines(int widthLimit, Dictionary<int, string> allLines)
        {
            // Check lines that exceeds width limits.
            var exceedingWidthLines = allLines.Where(x => x.Value.Length > widthLimit).Select(x => x.Key).ToList();
            if (exceedingWidthLines.Count() == 0)
            {
                return false;
            }

            foreach (var index in exceedingWidthLines)
            {
                allLines[index] = allLines[index].Substring(0, widthLimit);
            }

            _logHelper.AppendLine();
            _logHelper.AppendLineFormat("Lines truncated: {0}", string.Join(", ", exceedingWidthLines));

            return true;
        }

        /// <summary>
        /// Tries each joinable layout line once, in ascending JoinPrecedence (OrderBy is stable, so
        /// ties keep layout order), and stops as soon as lineLimit is met. A line is merged with
        /// the next surviving line only if the space-joined text fits widthLimit, and that next
        /// line is removed.
        /// </summary>
        private bool TryJoinLines(int widthLimit, int lineLimit, Dictionary<int, string> allLines, List<IndexedLayoutLine> indexedLines)
        {
            if (allLines.Count <= lineLimit)
            {
                return false;
            }

            _logHelper.AppendLine();

            // Get the CanJoinIndexs from layout
            var canJoinLines =
                indexedLines
                .Where(x => x.LayoutLine.IsJoinable)
                .OrderBy(x => x.LayoutLine.JoinPrecedence)
                .Select(x => x.Index);

            // canJoinLines is a deferred query, re-run by this Count and by each ElementAt below;
            // its result stays the same because the layout lines are not modified.
            int canJoinLinesCount = canJoinLines.Count();

            if (canJoinLinesCount == 0)
            {
                _logHelper.AppendLine("Joinable Lines not found.");
                return false;
            }

            _logHelper.AppendLineFormat("Joinable Lines: {0}", string.Join(", ", canJoinLines));

            // Keep track of where the line is joining
            Dictionary<int, int> joinIndexReferences = new Dictionary<int, int>();
            // Maps each original key to the key now holding its text, starting with every key
            // mapped to itself; layout lines that RetrieveLines dropped are absent, so they are
            // skipped.
            allLines.Keys.ToList().ForEach(x => joinIndexReferences.Add(x, x));

            int currentIndex = 0;
            bool isJoined = false;
            do
            {
                int referenceJoinIndex;
                // The index advances before any continue, so each joinable line is tried exactly
                // once; entering the do-while is safe because the count was checked to be
                // non-zero.
                int originalIndex = canJoinLines.ElementAt(currentIndex);
                currentIndex++;

                if (!joinIndexReferences.TryGetValue(originalIndex, out referenceJoinIndex) ||
                    !allLines.ContainsKey(referenceJoinIndex))
                {
                    continue; // Process next CanJoinIndex.
                }

                // Takes the first entry after the holder in enumeration order, in which
                // RetrieveLines added keys in ascending order.
                KeyValuePair<int, string> nextActiveLine =
                    allLines
                    .SkipWhile(x => x.Key <= referenceJoinIndex)
                    .FirstOrDefault();

                // A default pair means nothing follows the holder; an empty following line is
                // never absorbed.
                if (nextActiveLine.Equals(default(KeyValuePair<int, string>)) ||
                    string.IsNullOrEmpty(nextActiveLine.Value))
                {
                    continue; // Process next CanJoinIndex.
                }

                // Join the contentInLine of the 2 lines together (CanJoinIndex and next contentInLine). Separated by a single space.
                string combinedLine = string.Join(WordSeparator, allLines[referenceJoinIndex], nextActiveLine.Value).Trim();

                // Checks if combined contentInLine(joined) by a single space exceeded the width dimension.
                //    If Yes, process next CanJoinIndex.
                //    If No
                //        Add the combined contentInLine to current join index.
                //        Remove the next active index.
                //        Update the join index map to indicate that the current join index is being joined with the next contentInLine.
                //        Update isJoined flag

                if (combinedLine.Length > widthLimit)
                {
                    continue; // Process next CanJoinIndex.
                }

                _logHelper.AppendLineFormat(" Joining line {0} with line {1}: \"{2}\"", referenceJoinIndex, nextActiveLine.Key, combinedLine);
                _logHelper.AppendLineFormat("  ~ Updated line {0} => {1}", nextActiveLine.Key, referenceJoinIndex);

                allLines[referenceJoinIndex] = combinedLine;
                allLines.Remove(nextActiveLine.Key);
                isJoined = true;
                for (int i = 0; i < joinIndexReferences.Count; i++)
                {
                    var keyvaluepair = joinIndexReferences.ElementAt(i);
                    if (keyvaluepair.Value == nextActiveLine.Key)
                    {
                        joinIndexReferences[keyvaluepair.Key] = referenceJoinIndex;
                    }
                }

            } while (currentIndex < canJoinLinesCount && allLines.Count > lineLimit);

            _logHelper.AppendLine();
            return isJoined;
        }

        #endregion

        #region Private Classes

        /// <summary>
        /// Carries a layout line with its position in the layout, the key used throughout
        /// ApplyLayout.
        /// </summary>
        private class IndexedLayoutLine
        {
            public IndexedLayoutLine(int index, IFormatLayoutLine layoutLine)
            {
                Index = index;
                LayoutLine = layoutLine;
            }
            public int Index { get; set; }
            public IFormatLayoutLine LayoutLine { get; set; }
        }

        #endregion
    }
}
