/*
 * Provides two shared, field-free strategies for stepping to the next or previous line within a
 * set of line indexes. Scope steps by position in the given sequence, so gaps in numbering are
 * skipped. Default steps by exactly one line number and succeeds only if that number is in the
 * set. Both return false when no step is possible.
 */
using System.Collections.Generic;
using System.Linq;

namespace Synonor.Drademex.Standardize.Standardization
{
    internal static class TargetLineStrategyFactory
    {
        private static ITargetLineStrategy _scopeStrategy = new ScopeStrategy();

        private static ITargetLineStrategy _defaultStrategy = new DefaultStrategy();

        public static ITargetLineStrategy Scope
        {
            get
            {
                return _scopeStrategy;
            }
        }

        public static ITargetLineStrategy Default
        {
            get
            {
                return _defaultStrategy;
            }
        }

        private class ScopeStrategy : ITargetLineStrategy
        {
            public bool TryGetNextLine(IEnumerable<uint> inScopedLines, uint currentLine, out uint nextLine)
            {
                var orderedScopedLines = inScopedLines.ToList();

                var currentLineIndexOnOrderedScopedLines = orderedScopedLines.IndexOf(currentLine);
                var nextLineIndexOnOrderedScopedLines = currentLineIndexOnOrderedScopedLines + 1;

                var isCurrentLineInScope = currentLineIndexOnOrderedScopedLines != -1;
                var isNextLineWithinBound = nextLineIndexOnOrderedScopedLines < orderedScopedLines.Count;

                if (isCurrentLineInScope && isNextLineWithinBound)
                {
                    nextLine = orderedScopedLines[nextLineIndexOnOrderedScopedLines];
                    return true;
                }

                // On failure the out value is reset to 0. Callers must rely on the return value,
                // since 0 may itself be a valid line.
                nextLine = 0;
                return false;
            }

            public bool TryGetPreviousLine(IEnumerable<uint> inScopedLines, uint currentLine, out uint previousLine)
            {
                var orderedScopedLines = inScopedLines.ToList();

                var currentLineIndexOnOrderedScopedLines = orderedScopedLines.IndexOf(currentLine);
                var previousLineIndexOnOrderedScopedLines = currentLineIndexOnOrderedScopedLines - 1;

                var isCurrentLineInScope = currentLineIndexOnOrderedScopedLines != -1;
                var isNextLineWithinBound = previousLineIndexOnOrderedScopedLines > -1;

                if (isCurrentLineInScope && isNextLineWithinBound)
                {
                    previousLine = orderedScopedLines[previousLineIndexOnOrderedScopedLines];
                    return true;
                }

                previousLine = 0;
                return false;
            }
        }

        private class DefaultStrategy : ITargetLineStrategy
        {
            public bool TryGetNextLine(IEnumerable<uint> inScopedLines, uint currentLine, out uint nextLine)
            {
                nextLine = currentLine + 1;
                return inScopedLines.Contains(nextLine);
            }

            public bool TryGetPreviousLine(IEnumerable<uint> inScopedLines, uint currentLine, out uint previousLine)
            {
                // uint arithmetic: in the default unchecked context, a current line of 0 gives
                // 4294967295, which fails unless that value is in scope.
                previousLine = currentLine - 1;
                return inScopedLines.Contains(previousLine);
            }
        }
    }
}
