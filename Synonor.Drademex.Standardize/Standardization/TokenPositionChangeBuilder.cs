/*
 * Turns one regex match of a manipulation rule over a scoped block of lines into a list of
 * TokenPositionChange edits. Groups used by output lines become token moves to their output line
 * and slot. Groups captured by match lines but used by no output line become token removals. Moves
 * are then merged: adjacent partial-token pieces become one reference token, contiguous whole
 * tokens become one longer move, and target slots are repacked per line. BuildChanges finally
 * derives line insertions and deletions from the line indices of these edits and returns
 * everything in application order.
 */
using Synonor.Drademex.Standardize.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Synonor.Drademex.Standardize.Standardization
{
    /// <summary>
    /// Builds the list of position changes based on the match rule and regular expression.
    /// </summary>
    internal class TokenPositionChangeBuilder
    {
        internal static List<TokenPositionChange> BuildChanges(Synonor.Drademex.Standardize.Model.Manipulation matchRule, RegexGroupProcessor regexProcessor, Match match, IEnumerable<uint> newScopedLineNumbers)
        {
            List<TokenPositionChange> values = new List<TokenPositionChange>();
            // Index in this array is a line's place within the scope; the value is its absolute
            // line number. Both aggregators rebuild the same mapping from it.
            uint[] newScopedLineNumbersList = newScopedLineNumbers.ToArray();
            IEnumerable<TokenPositionChange> moveOperations = AggregateTokenMovements(matchRule, regexProcessor, newScopedLineNumbersList, match);
            IEnumerable<TokenPositionChange> removeOperations = AggregateTokenDeletions(matchRule, regexProcessor, newScopedLineNumbersList, match);
            // These sequences are lazy over lists that are already materialised, so each later
            // Except re-reads them without rebuilding the changes.
            IEnumerable<uint?> lineMovedIndices = moveOperations.Select(change => change.SourceLineIndex);
            IEnumerable<uint?> lineToBeMovedIndices = moveOperations.Select(change => change.TargetLineIndex);
            IEnumerable<uint?> lineToBeRemovedIndices = removeOperations.Select(change => change.TargetLineIndex);

            IEnumerable<TokenPositionChange> addLineOperations = lineToBeMovedIndices.Except(lineMovedIndices).Except(lineToBeRemovedIndices).Distinct().Select(lineIndex => TokenPositionChange.CreateLineAdd(lineIndex.Value));
            // Lines that lose tokens to removal and receive no moved token.
            IEnumerable<uint?> movedOutOfLines = lineToBeRemovedIndices.Except(lineToBeMovedIndices);
            IEnumerable<uint?> movedWithinLines = lineMovedIndices.Except(lineToBeMovedIndices);
            // Both sets become LineRemove edits, one per line index.
            IEnumerable<TokenPositionChange> removeLineOperations = movedOutOfLines.Union(movedWithinLines).Distinct().Select(lineIndex => TokenPositionChange.CreateLineRemove(lineIndex.Value));

            // List order is line additions, then moves, then token removals, then line removals.
            // Each target line is therefore added before the moves that fill it, and lines are
            // removed only after their tokens have moved or been deleted.
            values.AddRange(addLineOperations);
            values.AddRange(moveOperations);
            values.AddRange(removeOperations);
            values.AddRange(removeLineOperations);
            return values;
        }

        /// <summary>
        /// Walks the rule's output lines in order and, for each output token whose group matched,
        /// emits a move from the token's source line and word slot to its output line and running
        /// slot. The raw moves are merged and repacked by AggregateChanges and then sorted by
        /// target slot, then target line.
        /// </summary>
        private static IEnumerable<TokenPositionChange> AggregateTokenMovements(Synonor.Drademex.Standardize.Model.Manipulation matchRule, RegexGroupProcessor regexProcessor, uint[] scopedLineNumbers, Match match)
        {
            List<TokenPositionChange> changes = new List<TokenPositionChange>();
            Dictionary<uint, uint> sourceLineMapping = new Dictionary<uint, uint>();

            for (int index = 0; index < scopedLineNumbers.Length; index++)
            {
                sourceLineMapping.Add((uint)index, scopedLineNumbers[index]);
            }

            // Group 0 is the whole match, so it is skipped. First throws InvalidOperationException
            // if no other group captured a non-empty value.
            Group firstMatchedGroup = match.Groups.Cast<Group>().Skip(1).First(c => c.Success && !string.IsNullOrEmpty(c.Value));

            uint srcLineOffset = regexProcessor.GetTokenLineIndex(firstMatchedGroup.Value, firstMatchedGroup.Index);

            for (int outputLineIndex = 0, numberOfOutputLines = matchRule.OutputLines.Count; outputLineIndex < numberOfOutputLines; outputLineIndex++)
            {
                PatternLine outputLine = matchRule.OutputLines[outputLineIndex];
                int tokenPosition = 0;

                for (int tokenIndex = 0, numberOfGroup = outputLine.Items.Count; tokenIndex < numberOfGroup; tokenIndex++)
                {
                    // Output items are expected to be PatternTokens; any other item makes e null
                    // and the next line fails.
                    PatternToken e = outputLine.Items[tokenIndex] as PatternToken;
                    // A name that is not in the regex yields an unsuccessful group, so the token
                    // is skipped.
                    Group matchedGroup = match.Groups[e.RegexCapturedGroupName];

                    if (matchedGroup.Success && !string.IsNullOrEmpty(matchedGroup.Value))
                    {
                        string groupValue = matchedGroup.Value;
                        int groupValuePosition = match.Groups[e.RegexCapturedGroupName].Index;
                        Token token = regexProcessor.GetToken(groupValue, groupValuePosition);
                        uint lineIndex = regexProcessor.GetTokenLineIndex(groupValue, groupValuePosition);
                        uint originalLineNumber = sourceLineMapping[lineIndex];
                        // Scope line index that this output line lands on, counted from the line
                        // of the first matched token.
                        uint lineRelative = (uint)outputLineIndex + srcLineOffset;
                        uint newLineNumber;

                        // Past the end of the scope, the line number keeps counting up from the
                        // last scoped line. With scope [10, 11, 12] and lineRelative 4, the result
                        // is 4 - 2 + 12 = 14.
                        if (lineRelative >= (uint)sourceLineMapping.Count)
                        {
                            newLineNumber = lineRelative - (uint)(sourceLineMapping.Count - 1) + sourceLineMapping.Last().Value;
                        }
                        else
                        {
                            newLineNumber = sourceLineMapping[lineRelative];
                        }

                        // The pattern name "ANY" accepts a token of any name; otherwise the
                        // token's name must equal the pattern name, ignoring case.
                        bool nameMatchesWithWidcard = e.Name.Equals("ANY", StringComparison.OrdinalIgnoreCase);
                        bool nameMatchesWithTag = token.Name.Equals(e.Name, StringComparison.OrdinalIgnoreCase);

                        if (nameMatchesWithWidcard || nameMatchesWithTag)
                        {
                            // Both branches give the same value, because tokenPosition restarts at
                            // 0 for each output line and only grows after a move is added.
                            int tokenNewPosition = tokenIndex == 0 ? 0 : tokenPosition;
                            // WordPosition counts from 1 and slots count from 0, so a token at
                            // word 3 moves from slot 2.
                            TokenPositionChange value = TokenPositionChange.CreateTokenMove(originalLineNumber, (uint)(token.WordPosition - 1), newLineNumber, (uint)tokenNewPosition, (uint)token.Length, token);
                            changes.Add(value);
                            // Slots advance only for emitted tokens. Output tokens of lengths 1, 2
                            // and 1 get target slots 0, 1 and 3.
                            tokenPosition += token.Length;
                        }
                    }
                }
            }

            return OrderChangesByPositionThenLine(AggregateChanges(changes));
        }

        /// <summary>
        /// Emits a removal for each match-line group that captured a non-empty value but is used by
        /// no output token, so tokens the rule drops are deleted from their absolute line.
        /// </summary>
        private static IEnumerable<TokenPositionChange> AggregateTokenDeletions(Synonor.Drademex.Standardize.Model.Manipulation matchRule, RegexGroupProcessor regexProcessor, uint[] scopedLineNumbers, Match match)
        {
            List<TokenPositionChange> changes = new List<TokenPositionChange>();
            // Cast throws InvalidCastException if any output item is not a PatternToken.
            IEnumerable<PatternToken> allOutputTokens = matchRule.OutputLines.SelectMany(outputLine => outputLine.Items.Cast<PatternToken>());
            IEnumerable<string> patternGroupsMappedInOutputLine = allOutputTokens.Select(e => e.RegexCapturedGroupName);
            Dictionary<uint, uint> sourceLineMapping = new Dictionary<uint, uint>();

            for (int index = 0; index < scopedLineNumbers.Length; index++)
            {
                sourceLineMapping.Add((uint)index, scopedLineNumbers[index]);
            }

            foreach (PatternLine patternLine in matchRule.MatchLines)
            {
                // The group-name sequence is lazy and is re-evaluated for every item checked.
                IEnumerable<PatternItem> unmappedItems = patternLine.Items.Where(matchLineItem => !patternGroupsMappedInOutputLine.Contains(matchLineItem.RegexCapturedGroupName));

                foreach (PatternItem patternItem in unmappedItems)
                {
                    // Items without a group name are skipped.
                    if (!string.IsNullOrEmpty(patternItem.RegexCapturedGroupName))
                    {
                        Group matchedGroup = match.Groups[patternItem.RegexCapturedGroupName];

                        if (matchedGroup.Success && !string.IsNullOrEmpty(matchedGroup.Value))
                        {
                            string name = matchedGroup.Value;
                            int namePosition = match.Groups[patternItem.RegexCapturedGroupName].Index;
                            Token token = regexProcessor.GetToken(name, namePosition);
                            uint lineIndex = regexProcessor.GetTokenLineIndex(name, namePosition);
                            // The location goes into the target fields, using the same zero-based
                            // slot conversion as the moves.
                            TokenPositionChange change = TokenPositionChange.CreateTokenRemove(sourceLineMapping[lineIndex], (uint)(token.WordPosition - 1), (uint)token.Length);
                            changes.Add(change);
                        }
                    }
                }
            }

            return changes;
        }

        private static IEnumerable<TokenPositionChange> OrderChangesByPositionThenLine(IEnumerable<TokenPositionChange> changes)
        {
            // Null indices sort first. ToList fixes the order, so later Count and ElementAt calls
            // do not re-sort.
            return changes.OrderBy(change => change.TargetTokenPositionIndex).ThenBy(change => change.TargetLineIndex).ToList();
        }

        private static IEnumerable<TokenPositionChange> OrderChangesByLineThenPosition(IEnumerable<TokenPositionChange> changes)
        {
            return changes.OrderBy(change => change.TargetLineIndex).ThenBy(change => change.TargetTokenPositionIndex).ToList();
        }

        private static IEnumerable<TokenPositionChange> AggregateChanges(IEnumerable<TokenPositionChange> changes)
        {
            // Partial-token moves and the other moves are merged separately, and the combined
            // result has its target slots repacked per target line.
            return UpdateTargetPositionIndex(AggregatePartialTokenChanges(changes).Concat(AggregateNormalChanges(changes)));
        }

        /// <summary>
        /// This Step merge partial tokens which are in consecutive scope, move position change as one token
        /// </summary>
        /// <param name="changes"></param>
        /// <returns></returns>
        private static IEnumerable<TokenPositionChange> AggregatePartialTokenChanges(IEnumerable<TokenPositionChange> changes)
        {
            // Works only on moves whose reference token is a partial token, ordered by target line
            // and then target slot so that pieces of one word sit next to each other.
            var result = new List<TokenPositionChange>();
            var partialTokenchanges = OrderChangesByLineThenPosition(changes.Where(c => c.ReferenceToken != null && c.ReferenceToken.IsPartialToken));

            for (int i = 0; i < partialTokenchanges.Count(); i++)
            {
                var change = partialTokenchanges.ElementAt(i);

                if (change.ChangeType != TokenPositionChangeType.TokenMove)
                {
                    result.Add(change);
                }
                else
                {
                    // Every later candidate is compared with this first change and its token, not
                    // with the previous piece.
                    var baseChange = change;
                    var baseToken = baseChange.ReferenceToken;
                    var tokenList = new List<Token> { baseToken };

                    // loop to check if next token is in consecutive scope
                    var j = i + 1;
                    for (; j < partialTokenchanges.Count(); j++)
                    {
                        var nextChange = partialTokenchanges.ElementAt(j);

                        // check if change is in the same line
                        if (nextChange.TargetLineIndex != baseChange.TargetLineIndex) break;
                        if (nextChange.SourceLineIndex != baseChange.SourceLineIndex) break;

                        // The candidate must sit in the next slot after the pieces collected so
                        // far. This counts tokens rather than lengths, so with base slot 4 and two
                        // pieces collected, the next piece must be at slot 6.
                        if (nextChange.TargetTokenPositionIndex != baseChange.TargetTokenPositionIndex + tokenList.Count) break;

                        var nextToken = nextChange.ReferenceToken;

                        //it may appear that priting last words will have no issue regardless of their position
                        //but can be problematic in future development.
                        //e.g (examples in 'ReferenceTokenString')
                        //("33", "Rd", "33 Art Rd") to "21/33 Art Rd"
                        //can be wrongly processed to "21/33 Rdt Art"
                        //hence only adding tokens if they are adjacent in same sequence.
                        if (nextToken.WordPosition != baseToken.WordPosition) break;
                        // The candidate must start after the first piece ends. For example, a
                        // piece at character 5 is rejected when the first piece ends at character
                        // 7.
                        if (nextToken.CharacterPosition <= baseToken.CharacterEndPosition) break;
                        tokenList.Add(nextToken);
                    }

                    // if there is only one token in tokenList, means there is no partial token aggregate, add the change as normal
                    if (tokenList.Count == 1) result.Add(baseChange);
                    else
                    {
                        // create new change for aggregated token
                        i = j - 1;
                        // The merged token's content is the pieces' content joined in list order
                        // with no separator. The outer index has just been moved to the last
                        // merged piece.
                        string referenceTokenString = string.Join(string.Empty, tokenList.Select(t => t.Content));
                        var newToken = new Token("ReferenceToken", "Z",
                                                referenceTokenString, baseToken.TokenPosition, tokenList[0].WordPosition, 0, Event.None);

                        // If the run goes from a start piece to a middle piece, the merged token
                        // is marked as a start at character 1. If it goes from a middle piece to
                        // an end piece, it is marked as an end at the first piece's character
                        // position. Any other run is flagged as both start and end.
                        if (tokenList[0].PartialTokenPosition.HasFlag(TokenPosition.Start) && tokenList[tokenList.Count - 1].PartialTokenPosition.HasFlag(TokenPosition.Middle))
                        {
                            newToken.SetCharacterPosition(1, TokenPosition.Start);
                        }
                        else if (tokenList[0].PartialTokenPosition.HasFlag(TokenPosition.Middle) && tokenList[tokenList.Count - 1].PartialTokenPosition.HasFlag(TokenPosition.End))
                        {
                            newToken.SetCharacterPosition(tokenList[0].CharacterPosition, TokenPosition.End);
                        }
                        else newToken.PartialTokenPosition = TokenPosition.Start | TokenPosition.End;

                        // The merged move keeps the first change's source, target and word length,
                        // so the absorbed pieces produce no moves of their own.
                        result.Add(TokenPositionChange.CreateTokenMove((uint)change.SourceLineIndex, (uint)change.SourceTokenPositionIndex, (uint)change.TargetLineIndex, (uint)change.TargetTokenPositionIndex, (uint)change.WordLength, newToken));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Merges runs of moves of whole tokens, or of moves without a reference token, into single
        /// moves when their sources are contiguous on one source line and they share a target line.
        /// </summary>
        private static IEnumerable<TokenPositionChange> AggregateNormalChanges(IEnumerable<TokenPositionChange> changes)
        {
            List<TokenPositionChange> values = new List<TokenPositionChange>();
            // Candidates are examined only as neighbours in this slot-then-line order. On a scope
            // with several target lines, a change for another line that sorts between two tokens
            // ends the run.
            IEnumerable<TokenPositionChange> orderedChanges = OrderChangesByPositionThenLine(changes.Where(c => c.ReferenceToken == null || !c.ReferenceToken.IsPartialToken));

            for (int i = 0; i < orderedChanges.Count(); i++)
            {
                TokenPositionChange change = orderedChanges.ElementAt(i);

                // Non-move changes are kept unchanged.
                if (change.ChangeType != TokenPositionChangeType.TokenMove)
                {
                    values.Add(change);
                    continue;
                }

                List<TokenPositionChange> concatenatedChanges = new List<TokenPositionChange>() { change };
                TokenPositionChange concatenateBaseChange = change;
                int j;
                long newTokenLength;

                for (j = i + 1; j < orderedChanges.Count(); j++)
                {
                    TokenPositionChange concateCandidate = orderedChanges.ElementAt(j);
                    // End of the last merged source span. For a base at slot 2 with length 1, the
                    // next candidate must start at slot 3.
                    uint concatenateBaseChangeEndIndex = concatenateBaseChange.SourceTokenPositionIndex.Value + concatenateBaseChange.WordLength.Value;
                    
                    if (concatenateBaseChange.TargetLineIndex != concateCandidate.TargetLineIndex)
                    {
                        break;
                    }

                    if (concatenateBaseChange.SourceLineIndex != concateCandidate.SourceLineIndex)
                    {
                        break;
                    }

                    if (concatenateBaseChangeEndIndex != concateCandidate.SourceTokenPositionIndex)
                    {
                        break;
                    }

                    concatenatedChanges.Add(concateCandidate);
                    concatenateBaseChangeEndIndex = concateCandidate.SourceTokenPositionIndex.Value + concateCandidate.WordLength.Value;
                    concatenateBaseChange = concateCandidate;
                    // Advances the outer index so that merged candidates are not processed again.
                    i = j;
                }

                // Lengths are summed. A base at slot 2 with length 1 followed by a candidate at
                // slot 3 with length 2 becomes one move from slot 2 with length 3, keeping the
                // base's target slot and reference token.
                newTokenLength = concatenatedChanges.Sum(c => (long)c.WordLength);
                values.Add(TokenPositionChange.CreateTokenMove(change.SourceLineIndex.Value, change.SourceTokenPositionIndex.Value, change.TargetLineIndex.Value, change.TargetTokenPositionIndex.Value, (uint)newTokenLength, change.ReferenceToken));
            }

            return values;
        }

        /// <summary>
        /// Closes gaps left by merging. On each target line, moves are renumbered in target-slot
        /// order, starting at 0 and advancing by each move's word length.
        /// </summary>
        private static IEnumerable<TokenPositionChange> UpdateTargetPositionIndex(IEnumerable<TokenPositionChange> changes)
        {
            List<TokenPositionChange> values = new List<TokenPositionChange>();
            Dictionary<uint, SortedList<uint, TokenPositionChange>> changesPerTargetLine = new Dictionary<uint, SortedList<uint, TokenPositionChange>>();

            // Group changes per target line, sorted by target position.
            foreach (TokenPositionChange change in changes)
            {
                SortedList<uint, TokenPositionChange> changesForTargetLine;

                // Changes without a target line or slot are passed through unchanged and placed
                // ahead of the renumbered ones.
                if (!change.TargetLineIndex.HasValue ||
                    !change.TargetTokenPositionIndex.HasValue)
                {
                    values.Add(change);
                    continue;
                }

                if (!changesPerTargetLine.TryGetValue(change.TargetLineIndex.Value, out changesForTargetLine))
                {
                    changesForTargetLine = new SortedList<uint, TokenPositionChange>();
                    changesPerTargetLine.Add(change.TargetLineIndex.Value, changesForTargetLine);
                }

                // SortedList.Add throws ArgumentException if two changes share a target line and
                // target slot.
                changesForTargetLine.Add(change.TargetTokenPositionIndex.Value, change);
            }

            // Update target position of changes in all lines.
            foreach (SortedList<uint, TokenPositionChange> changesInTargetLine in changesPerTargetLine.Values)
            {
                // Renumbering restarts at 0 for every target line.
                uint newTargetPosition = 0;

                // Move in order of target token position.
                for (int changeIndex = 0; changeIndex < changesInTargetLine.Values.Count; changeIndex++)
                {
                    TokenPositionChange change = changesInTargetLine.ElementAt(changeIndex).Value;

                    // Each entry is rebuilt as a move. On one line, moves at slots 0 and 5 with
                    // lengths 2 and 1 end up at slots 0 and 2.
                    values.Add(TokenPositionChange.CreateTokenMove(
                        change.SourceLineIndex.Value, change.SourceTokenPositionIndex.Value,
                        change.TargetLineIndex.Value, newTargetPosition,
                        change.WordLength.Value, change.ReferenceToken));
                    newTargetPosition += change.WordLength.Value;
                }
            }

            return values;
        }
    }
}
