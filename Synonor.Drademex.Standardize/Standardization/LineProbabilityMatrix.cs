using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Synonor.Drademex.Standardize.Model;
using log4net;
using Manipulation = Synonor.Drademex.Standardize.Model.Manipulation;

namespace Synonor.Drademex.Standardize.Standardization
{
    /// <summary>
    /// Data structure holds line classification probabilities
    /// </summary>
    internal class LineProbabilityMatrix
    {
        #region Field
        /// <summary>
        /// Wraps a manipulation pattern so it only matches whole comma-separated items. The
        /// lookbehind needs a comma or the start, and the lookahead needs a comma or the end. With
        /// pattern "B", "A,B,C" matches but "A,BC" does not.
        /// </summary>
        private const string RegexToPreventPartialMatchInManipulation = "(?<=,|^){0}(?=,|$)";
        /// <summary>
        /// Node order in this list is the line order. Every method that adds or removes a node
        /// renumbers the nodes after it, so LineNumber stays equal to the node's position. Lookups
        /// by ElementAt and by LineNumber rely on that.
        /// </summary>
        private LinkedList<LineClassificationNode> _lineClassificationMatrix;
        /// <summary>
        /// Column order for the diagnostic table printed by ToString.
        /// </summary>
        private List<string> _lineClassificationDefinitionList;
        private ILog _log = LogManager.GetLogger(typeof(LineProbabilityMatrix));
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="LineProbabilityMatrix"/> class.
        /// </summary>
        /// <param name="lineClassificationDefinitionList">The line classification definition list.</param>
        /// <param name="lineValueList">The line value list.</param>
        public LineProbabilityMatrix(IEnumerable<string> lineClassificationDefinitionList, IEnumerable<StandardizeInputLine> lineValueList)
        {
            if (lineClassificationDefinitionList == null)
            {
                throw new ArgumentNullException("lineClassificationDefinitionList");
            }
            // Copied to a list so later changes to the caller's sequence do not change the table
            // columns.
            _lineClassificationDefinitionList = lineClassificationDefinitionList.ToList();
            // Line numbers and input line numbers both start at 0 in input order.
            _lineClassificationMatrix = ConstructMatrix(lineValueList);
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Gets the line classification probability.
        /// </summary>
        /// <param name="lineNumber">The line number.</param>
        /// <returns>Dictionary holds probability for the line index provided as input</returns>
        public Dictionary<string, int> GetLineClassificationProbability(int lineNumber)
        {
            // Looks up by list position, not by LineNumber. The two agree only while the
            // renumbering invariant holds.
            LineClassificationNode targetLine = _lineClassificationMatrix.ElementAt(lineNumber);

            return targetLine.GetLineClassificationProbability();
        }

        /// <summary>
        /// Gets the line probability matrix.
        /// </summary>
        /// <returns>All Line Classification Node in matrix</returns>
        public LineClassificationNode[] GetLineProbabilityMatrix()
        {
            return _lineClassificationMatrix.ToArray();
        }

        /// <summary>
        /// Updates the probability.
        /// </summary>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="type">The type.</param>
        /// <param name="classificationName">Name of the classification.</param>
        /// <param name="probability">The probability.</param>
        /// <returns>updated probability</returns>
        public int UpdateProbability(int lineNumber, ClassificationProbabilityType type, string classificationName, int probability)
        {
            int updatedProbability = _lineClassificationMatrix.First(node => node.LineNumber == lineNumber).UpdateProbability(type, classificationName, probability);
            return updatedProbability;
        }

        /// <summary>
        /// Sets the probability.
        /// </summary>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="type">The type.</param>
        /// <param name="classificationName">Name of the classification.</param>
        /// <param name="probability">The probability.</param>
        public void SetProbability(int lineNumber, ClassificationProbabilityType type, string classificationName, int probability)
        {
            _lineClassificationMatrix.First(node => node.LineNumber == lineNumber).SetProbability(type, classificationName, probability);
        }

        /// <summary>
        /// Sets the line content.
        /// </summary>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="content">The content.</param>
        public void SetLineContent(int lineNumber, string content)
        {
            _lineClassificationMatrix.First(node => node.LineNumber == lineNumber).LineContent = content;
        }

        /// <summary>
        /// Removes the probability.
        /// </summary>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="type">The type.</param>
        /// <param name="classificationName">Name of the classification.</param>
        public void RemoveProbability(int lineNumber, ClassificationProbabilityType type, string classificationName)
        {
            _lineClassificationMatrix.First(node => node.LineNumber == lineNumber).RemoveProbability(type, classificationName);
        }

        /// <summary>
        /// Gets the total probability.
        /// </summary>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="classificationName">Name of the classification.</param>
        /// <returns>if no classification exists for input returns null otherwise total probability for the line number provided</returns>
        public int? GetTotalProbability(int lineNumber, string classificationName)
        {
            return _lineClassificationMatrix.ElementAt(lineNumber).GetTotalProbability(classificationName);

        }

        /// <summary>
        /// Gets the total probability.
        /// </summary>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="classificationName">Name of the classification.</param>
        /// <param name="classificationType">Type of the classification.</param>
        /// <returns>if no classification exists for input returns null otherwise total probability for the line number provided</returns>
        public int? GetTotalProbability(int lineNumber, string classificationName, ClassificationProbabilityType classificationType)
        {
            return _lineClassificationMatrix.ElementAt(lineNumber).GetTotalProbability(classificationName, classificationType);
        }

        /// <summary>
        /// Gets the total probability for specified classification. Returns probability of specified classification.
        /// </summary>
        /// <param name="classificationName">Name of the classification.</param>
        /// <returns>returns total probability for all lines</returns>
        public int? GetTotalProbability(string classificationName)
        {
            // Tracks separately whether any line had a value, so the result tells "no line has
            // this classification" (null) apart from a real sum of 0.
            bool hasClassificationProbability = false;
            int? totalProbability = 0;
            foreach (LineClassificationNode line in _lineClassificationMatrix)
            {
                int? probability = line.GetTotalProbability(classificationName);
                if (probability.HasValue)
                {
                    hasClassificationProbability = true;
                    totalProbability += probability;
                }
            }

            // Example: values 20, null and 30 give 50; all null gives null.
            return hasClassificationProbability ? totalProbability : null;
        }

        /// <summary>
        /// Sets the classification for line.
        /// </summary>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="classificationDefinition">The classification definition.</param>
        public void SetClassificationForLine(uint lineNumber, string classificationDefinition)
        {
            _lineClassificationMatrix.First(node => node.LineNumber == lineNumber).Classification = classificationDefinition;
        }

        /// <summary>
        /// Gets the contributted tokens.
        /// </summary>
        /// <param name="lineNumber">The line number.</param>
        /// <returns>returns contributted tokens for line</returns>
        public IEnumerable<Token> GetContributtedTokens(int lineNumber)
        {
            return _lineClassificationMatrix.First(node => node.LineNumber == lineNumber).ContributtedToken;
        }

        /// <summary>
        /// set contributted tokens for specific line
        /// </summary>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="contributedToken">The contributed token.</param>
        public void SetContributtedTokens(int lineNumber, LinkedList<Token> contributedToken)
        {
            // First throws if no line has this number. The same holds for every lookup by
            // LineNumber here.
            LineClassificationNode node = _lineClassificationMatrix.First(n => n.LineNumber == lineNumber);
            foreach (Token token in contributedToken)
            {
                // Tokens are added one at a time onto the tokens the line already has. Nothing is
                // cleared first.
                node.AddContributedToken(token);
            }
        }

        /// <summary>
        /// Gets the found token for line number
        /// </summary>
        /// <param name="lineNumber">The line number.</param>
        /// <returns>returns found token for line number</returns>
        public IEnumerable<Token> GetFoundToken(int lineNumber)
        {
            return _lineClassificationMatrix.First(node => node.LineNumber == lineNumber).FoundToken;
        }

        /// <summary>
        /// Sets the found token for specific line number.
        /// </summary>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="foundTokens">The found tokens.</param>
        public void SetFoundToken(int lineNumber, IEnumerable<Token> foundTokens)
        {
            _lineClassificationMatrix.First(node => node.LineNumber == lineNumber).AddFoundToken(foundTokens);
        }

        /// <summary>
        /// Adds the contributed token.
        /// </summary>
        /// <param name="tokenToAdd">The token to add.</param>
        /// <param name="lineIndex">Index of the line.</param>
        /// <returns>Contributed token</returns>
        public Token AddContributedToken(Token tokenToAdd, int lineIndex)
        {
            Token token = _lineClassificationMatrix.First(node => node.LineNumber == lineIndex).AddContributedToken(tokenToAdd);
            return token;
        }

        /// <summary>
        /// Adds the transformation token.
        /// </summary>
        /// <param name="transformationKey">The transformation key.</param>
        /// <param name="lineIndex">Index of the line.</param>
        /// <param name="tokens">The tokens.</param>
        public void AddTransformationToken(string transformationKey, int lineIndex, IEnumerable<Token> tokens)
        {
            _lineClassificationMatrix
                .First(node => node.LineNumber == lineIndex)
                .AddTransformationTokens(transformationKey, tokens);
        }

        /// <summary>
        /// Clears the transformation token.
        /// </summary>
        /// <param name="transformationKey">The transformation key.</param>
        /// <param name="lineIndex">Index of the line.</param>
        public void ClearTransformationToken(string transformationKey, int lineIndex)
        {
            _lineClassificationMatrix
                .First(node => node.LineNumber == lineIndex)
                .ClearTransformationTokens(transformationKey);
        }

        /// <summary>
        /// Adds the found token.
        /// </summary>
        /// <param name="tokenToAdd">The token to add.</param>
        /// <param name="lineIndex">Index of the line.</param>
        public void AddFoundToken(Token tokenToAdd, int lineIndex)
        {
            _lineClassificationMatrix.First(node => node.LineNumber == lineIndex).AddFoundToken(tokenToAdd);
        }

        /// <summary>
        /// Removes the found token.
        /// </summary>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="tokenPosition">The token position.</param>
        /// <returns></returns>
        public bool RemoveFoundToken(int lineNumber, int tokenPosition)
        {
            return _lineClassificationMatrix.First(node => node.LineNumber == lineNumber).RemoveFoundToken(tokenPosition);
        }

        /// <summary>
        /// Gets all found token.
        /// </summary>
        /// <param name="lineIndex">Index of the line.</param>
        /// <returns></returns>
        public IEnumerable<Token> GetAllFoundToken(int lineIndex)
        {
            return _lineClassificationMatrix.First(node => node.LineNumber == lineIndex).FoundToken;
        }

        /// <summary>
        /// Inserts the line after.
        /// </summary>
        /// <param name="lineNumber">The line number.</param>
        public void InsertLineAfter(uint lineNumber)
        {
            // The new line goes directly after the line at this position and gets the next number.
            LineClassificationNode targetLine = _lineClassificationMatrix.ElementAt((int)lineNumber);
            LinkedListNode<LineClassificationNode> nodeToInsertAfter = _lineClassificationMatrix.Find(targetLine);
            LineClassificationNode nodeToInsert = new LineClassificationNode();
            nodeToInsert.LineNumber = targetLine.LineNumber + 1;
            // The inserted line keeps the input line number and user influence of the line it
            // follows, so it still traces back to the same input line.
            nodeToInsert.InputLineNumber = targetLine.InputLineNumber;
            nodeToInsert.UserInfluenceClassification = targetLine.UserInfluenceClassification;
            nodeToInsert.UserInfluenceType = targetLine.UserInfluenceType;
            LinkedListNode<LineClassificationNode> insertedNode = _lineClassificationMatrix.AddAfter(nodeToInsertAfter, nodeToInsert);
            // Every later line is renumbered from its predecessor. Example: lines 0,1,2 with an
            // insert after 0 become 0,1(new),2,3.
            while (insertedNode.Next != null)
            {
                insertedNode = insertedNode.Next;
                insertedNode.Value.LineNumber = insertedNode.Previous.Value.LineNumber + 1;
            }
        }

        /// <summary>
        /// Removes the line.
        /// </summary>
        /// <param name="lineNumber">The line number.</param>
        public void RemoveLine(uint lineNumber)
        {
            if (_lineClassificationMatrix.Count < lineNumber)
            {
                throw new ArgumentOutOfRangeException("lineNumber", "Line Number is greater than number of lines available");
            }

            LineClassificationNode targetLine = this._lineClassificationMatrix.ElementAt((int)lineNumber);
            LinkedListNode<LineClassificationNode> nodeToDelete = _lineClassificationMatrix.Find(targetLine);
            // Captured before removal, because Next is no longer reachable from a node once it has
            // been taken out of the list.
            LinkedListNode<LineClassificationNode> nodeToUpdate = nodeToDelete.Next;
            _lineClassificationMatrix.Remove(targetLine);
            // Each following line moves down by one to close the gap.
            while (nodeToUpdate != null)
            {
                nodeToUpdate.Value.LineNumber = nodeToUpdate.Value.LineNumber - 1;
                nodeToUpdate = nodeToUpdate.Next;
            }
        }

        /// <summary>
        /// Splits the line.
        /// </summary>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="positionToSplit">The position to split.</param>
        public void SplitLine(uint lineNumber, uint positionToSplit)
        {
            LineClassificationNode targetLine = _lineClassificationMatrix.First(node => node.LineNumber == lineNumber);
            // The clone starts with all state of the original line, including probabilities and
            // classification. Only the tokens and content are replaced below.
            LineClassificationNode nodeToAdd = (LineClassificationNode)targetLine.Clone();
            // Words are split on single spaces with empty entries dropped, so runs of spaces count
            // as one separator.
            string[] words = targetLine.LineContent.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Count() < positionToSplit)
            {
                throw new ArgumentException("Position is greater than number of words count", "positionToSplit");
            }

            // The new line takes the number right after the original. The loop after the insert
            // shifts all later lines up by one.
            nodeToAdd.LineNumber++;

            //Copy the contributed tokens
            List<Token> contibutedTokenList = targetLine.ContributtedToken.OrderBy(a => a.WordPosition).ToList();
            // Starts the clone's token list empty, so only tokens from the split position onward
            // are copied into it.
            nodeToAdd.RemoveTokens(0u);
            foreach (Token t in contibutedTokenList)
            {
                // Copied tokens keep their WordPosition unchanged. They are not rebased to the
                // start of the new line.
                if (t.WordPosition >= positionToSplit)
                {
                    nodeToAdd.AddContributedToken((Token)t.Clone());
                }
            }

            //Update the content of both lines
            targetLine.RemoveTokens(positionToSplit);
            // positionToSplit is 1-based. The current line keeps words 1..position-1 and the new
            // line gets the rest. Example: "12 HIGH ST FLAT 4" split at 4 gives "12 HIGH ST " and
            // "FLAT 4 ".
            StringBuilder currentLineBuilder = new StringBuilder();
            StringBuilder newLineBuilder = new StringBuilder();
            for (uint i = 0; i < positionToSplit - 1; i++)
            {
                currentLineBuilder.AppendFormat("{0} ", words[i]);
            }

            for (uint i = positionToSplit - 1; i < words.Count(); i++)
            {
                newLineBuilder.AppendFormat("{0} ", words[i]);
            }

            // Both contents keep a trailing space from the "{0} " format.
            targetLine.LineContent = currentLineBuilder.ToString();
            nodeToAdd.LineContent = newLineBuilder.ToString();

            //Add the node in the _matrix
            LinkedListNode<LineClassificationNode> nodeToInsertAfter = _lineClassificationMatrix.Find(targetLine);
            LinkedListNode<LineClassificationNode> nodeToUpdate = _lineClassificationMatrix.AddAfter(nodeToInsertAfter, nodeToAdd);
            // Renumbers every line after the inserted one so the numbers stay consecutive.
            while (nodeToUpdate.Next != null)
            {
                nodeToUpdate = nodeToUpdate.Next;
                nodeToUpdate.Value.LineNumber = nodeToUpdate.Previous.Value.LineNumber + 1;
            }
        }

        /// <summary>
        /// Applies the token position changes.
        /// </summary>
        /// <param name="tokenPositionChanges">The token position changes.</param>
        public void ApplyTokenPositionChanges(IEnumerable<TokenPositionChange> tokenPositionChanges)
        {
            // Snapshot of every line taken before any change. MoveToken reads source content and
            // tokens from this copy, because source lines are cleared before the moves run.
            IEnumerable<LineClassificationNode> originalLines = _lineClassificationMatrix
                .Select(e => e.Clone() as LineClassificationNode)
                .ToList();

            // Line additions run first so that moves can target the new line numbers.
            foreach (TokenPositionChange change in tokenPositionChanges.Where(change => change.ChangeType == TokenPositionChangeType.LineAdd))
            {
                change.ApplyOn(this, originalLines);
            }

            // Empties content, tokens and probabilities of every source and target line. Each move
            // then rebuilds its target from the snapshot. Without this step, moved words would
            // also stay on their source line.
            ClearProbabilitiesOfAffectedLines(tokenPositionChanges);

            // Moves into one line must reach it in ascending target position, because each move
            // inserts content at a word index of the partly rebuilt line.
            foreach (TokenPositionChange change in tokenPositionChanges.Where(change => change.ChangeType == TokenPositionChangeType.TokenMove))
            {
                change.ApplyOn(this, originalLines);
            }

            // Runs after all moves, so the word positions of the rebuilt lines are recomputed once
            // from their final content.
            UpdateTokenPositionsOfAffectedLines(tokenPositionChanges);

            // Removals run from the highest line number down. Removing a line lowers the numbers
            // of the lines after it, so the lower indexes stay valid. Example: removing 1 and 3 in
            // that order would make the old line 3 become 2 first.
            foreach (TokenPositionChange change in tokenPositionChanges.Where(change => change.ChangeType == TokenPositionChangeType.LineRemove).OrderByDescending(change => change.TargetLineIndex))
            {
                change.ApplyOn(this, originalLines);
            }
        }

        /// <summary>
        /// Manipulate lines in probability matrix according to the manipulation command in grammar lib
        /// </summary>
        /// <param name="transformationKey">The unique key of specific transformation type</param>
        /// <param name="manipulation">The manipulation Command</param>
        /// <param name="currentScopedLineIndexes">Current scoped line indexes</param>
        /// <param name="newScopedLineIndexes">new scoped line indexes after manipulation</param>
        /// <returns>
        /// If there is no match return false else true
        /// </returns>
        public bool TryManipulateLines(string transformationKey, Model.Manipulation manipulation, IEnumerable<uint> currentScopedLineIndexes, out IEnumerable<uint> newScopedLineIndexes)
        {
            StringBuilder builder = new StringBuilder();
            bool scopeChanged = false;

            // Only lines in the current scope take part in matching. Each line contributes its
            // tokens for this transformation key.
            Dictionary<LineClassificationNode, IEnumerable<Token>> lineTokensByLines = this.GetLineProbabilityMatrix()
                .Where(e => currentScopedLineIndexes.Contains(e.LineNumber))
                .ToDictionary(line => line, line => line.GetTransformationTokens(transformationKey));

            // The rule's pattern is matched against the processor's pattern string, not against
            // the line text.
            string manipulationMatchPattern = string.Format(CultureInfo.InvariantCulture, RegexToPreventPartialMatchInManipulation, manipulation.MatchPattern);

            RegexGroupProcessor processor = new RegexGroupProcessor(lineTokensByLines);
            string matchPattern = processor.MatchPattern;
            // Cast is lazy, but MatchCollection evaluates on the fixed input string, so Any and
            // the later Reverse see the same matches.
            IEnumerable<Match> matches = RegexHelper.Matches(matchPattern, manipulationMatchPattern).Cast<Match>();
            if (_log.IsDebugEnabled)
            {
                builder.AppendLine().AppendFormat(CultureInfo.InvariantCulture, "Best fit pattern used for matching: {0}", matchPattern).AppendLine();
                if (matches.Any())
                {
                    builder.AppendFormat(CultureInfo.InvariantCulture, "Manipulation Rule {0}: Match Succeeded", manipulation.ExecutionOrder)
                        .AppendLine();
                }
                else
                {
                    builder.AppendFormat(CultureInfo.InvariantCulture, "Manipulation Rule {0}: Match Failed", manipulation.ExecutionOrder)
                        .AppendLine();
                }

                builder
                    .AppendFormat(CultureInfo.InvariantCulture, " Match Pattern: {0}", manipulation.MatchPattern).AppendLine()
                    .AppendFormat(CultureInfo.InvariantCulture, " Description: {0}", manipulation.Description).AppendLine()
                    .AppendFormat(CultureInfo.InvariantCulture, " Display Pattern: {0}", manipulation.DisplayPattern).AppendLine();
            }

            // Replace matched numbers in reserve order (highest concatenation number need to be moved firstly in case of token position does not shift properly)
            // Token position got shifted because the concatenation process will concatenate two numbers into the line that contain the first number, thus the position of the second number in the
            // array will be changed or shifted, and will lead to attempt of moving two concatenation numbers into a line with wrong position of second number
            foreach (Match match in matches.Reverse())
            {
                // Changes are built against the current scope, which has already been renumbered
                // by the matches handled before.
                List<TokenPositionChange> tokenMovements = TokenPositionChangeBuilder.BuildChanges(manipulation, processor, match, currentScopedLineIndexes);
                this.ApplyTokenPositionChanges(tokenMovements);
                // Line numbers in scope are recomputed after every match, because its line
                // additions and removals shift the numbers the next match refers to.
                currentScopedLineIndexes = RecalculateLineNumbers(currentScopedLineIndexes, tokenMovements).ToList();
                // True as soon as one match was applied. It is false only when nothing matched.
                scopeChanged = true;

                if (_log.IsDebugEnabled)
                {
                    builder.AppendLine().AppendLine("Changes Applied:");
                    foreach (TokenPositionChange tokenMovement in tokenMovements)
                    {
                        builder.Append(" ~ ").AppendLine(tokenMovement.ToString());
                    }

                    builder.AppendLine().AppendLine("Remaining Tokens:");
                    foreach (LineClassificationNode line in this.GetLineProbabilityMatrix())
                    {
                        line.GetTransformationTokens(transformationKey)
                            .ToList()
                            .ForEach(token => builder.Append(" ~ ").AppendLine(token.ToString()));
                    }
                }
            }

            // Materialized so the out value does not stay a deferred query over the local list.
            newScopedLineIndexes = currentScopedLineIndexes.ToArray();

            if (_log.IsDebugEnabled)
            {
                // All debug output for one manipulation is written as one log entry.
                _log.Debug(builder.ToString());
            }

            return scopeChanged;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // The ordered query is deferred and is evaluated again by each call below.
            var lineProbabilitiesByLines = this._lineClassificationMatrix.OrderBy(e => e.LineNumber);
            // Prints one table per probability type, then the totals across all types.
            LogClassificationProbability(builder, lineProbabilitiesByLines, ClassificationProbabilityType.InitialLineContext);
            LogClassificationProbability(builder, lineProbabilitiesByLines, ClassificationProbabilityType.UserKnowledge);
            LogClassificationProbability(builder, lineProbabilitiesByLines, ClassificationProbabilityType.ContextRule);
            LogClassificationProbability(builder, lineProbabilitiesByLines);
            return builder.ToString();
        }
        #endregion

        #region Private Method
        internal void MoveToken(IEnumerable<LineClassificationNode> originalLines, int sourceLineIndex, int sourceStartIndex, int wordLength, int targetLineIndex, int targetStartIndex, Token referenceToken)
        {
            if (sourceLineIndex < 0 || sourceStartIndex < 0)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Move token with invalid source position. Line index:{0}, Token index:{1}", sourceLineIndex.ToString(CultureInfo.InvariantCulture), sourceStartIndex.ToString(CultureInfo.InvariantCulture)));
            }

            if (targetLineIndex < 0 || targetStartIndex < 0)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Move token with invalid target position. Line index:{0}, Token index:{1}", targetLineIndex.ToString(CultureInfo.InvariantCulture), targetStartIndex.ToString(CultureInfo.InvariantCulture)));
            }

            // Inclusive end index. Example: start 2 and length 3 cover words 2 to 4.
            int sourceEndIndex = sourceStartIndex + wordLength - 1;

            // The source comes from the snapshot and the target from the live list, because the
            // source line may already have been emptied in this pass.
            LineClassificationNode sourceLine = originalLines.First(line => line.LineNumber == sourceLineIndex);
            LineClassificationNode targetLine = _lineClassificationMatrix.First(line => line.LineNumber == targetLineIndex);

            IEnumerable<Token> foundTokens = sourceLine.FindFoundToken(sourceStartIndex, sourceEndIndex, referenceToken);
            IEnumerable<Token> contibutedTokens = sourceLine.FindContributedToken(sourceStartIndex, sourceEndIndex, referenceToken);
            Dictionary<string, List<Token>> transformationTokens = new Dictionary<string, List<Token>>();
            // Every transformation key of the source is carried over, even when it has no token in
            // range. The target then still gets an entry for that key.
            foreach (string transformationKey in sourceLine.TransformationTokenKeys)
            {
                IEnumerable<Token> tokens = sourceLine.FindTransformationToken(transformationKey, sourceStartIndex, sourceEndIndex, referenceToken);
                transformationTokens.Add(transformationKey, tokens.ToList());
            }

            // One offset moves all word positions from the source range to the target range.
            // Example: source start 3 and target start 0 give -3, so word 4 becomes word 1.
            int sourceTargetIndexDifference = targetStartIndex - sourceStartIndex;
            foreach (Token token in foundTokens)
            {
                UpdateTokenPosition(token, referenceToken, sourceTargetIndexDifference);
            }

            foreach (Token token in contibutedTokens)
            {
                UpdateTokenPosition(token, referenceToken, sourceTargetIndexDifference);
            }

            foreach (KeyValuePair<string, List<Token>> pair in transformationTokens)
            {
                foreach (Token token in pair.Value)
                {
                    UpdateTokenPosition(token, referenceToken, sourceTargetIndexDifference);
                }
            }

            targetLine.AddFoundToken(foundTokens);
            targetLine.AddContributedToken(contibutedTokens);
            foreach (KeyValuePair<string, List<Token>> pair in transformationTokens)
            {
                targetLine.AddTransformationTokens(pair.Key, pair.Value);
            }

            string content = string.Empty;
            // For a whole-word move the text is the source words in range. For a partial token the
            // first word is replaced by the reference token's own text, so only that fragment of
            // the word moves.
            if (referenceToken == null || !referenceToken.IsPartialToken)
            {
                content = sourceLine.GetContent(sourceStartIndex, sourceEndIndex);
            }
            else
            {
                if (sourceEndIndex > sourceStartIndex)
                {
                    content = referenceToken.Content + " " + sourceLine.GetContent(sourceStartIndex + 1, sourceEndIndex);
                }
                else
                {
                    content = referenceToken.Content;
                }
            }

            targetLine.InsertContent(targetStartIndex, content);
            // A move to the start of a line makes the moved words lead that line. The line then
            // takes the source line's probabilities (without ContextRule ones), its input line
            // number and its user influence.
            if (targetStartIndex == 0)
            {
                targetLine.ClearProbabilities();
                // ContextRule probabilities are left out, so context rules are evaluated again for
                // the new line layout.
                foreach (var classProb in sourceLine.ClassificationProbabilities.Where(e => e.ProbabilityType != ClassificationProbabilityType.ContextRule))
                {
                    targetLine.UpdateProbability(classProb.ProbabilityType, classProb.Name, classProb.Value);
                }

                targetLine.InputLineNumber = sourceLine.InputLineNumber;
                targetLine.UserInfluenceClassification = sourceLine.UserInfluenceClassification;
                targetLine.UserInfluenceType = sourceLine.UserInfluenceType;
            }
        }

        internal void RemoveToken(int removalLineIndex, int removalStartIndex, int wordLength)
        {
            // Only negative indexes are checked here. A missing line number throws from First.
            if (removalLineIndex < 0 || removalStartIndex < 0)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Remove token with invalid target position. Line index:{0}, Token index:{1}", removalLineIndex.ToString(CultureInfo.InvariantCulture), removalStartIndex.ToString(CultureInfo.InvariantCulture)));
            }

            int removalEndIndex = removalStartIndex + wordLength - 1;
            LineClassificationNode removalLine = _lineClassificationMatrix.First(line => line.LineNumber == removalLineIndex);
            // Tokens are removed before content, both by the same inclusive word range.
            removalLine.RemoveTokens(removalStartIndex, removalEndIndex);
            removalLine.RemoveContent(removalStartIndex, removalEndIndex);
        }

        internal void InsertLine(int targetLineIndex)
        {
            if (targetLineIndex < 0)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Insert line with invalid target position. Line index:{0}", targetLineIndex.ToString(CultureInfo.InvariantCulture)));
            }

            // The new line is empty. Its input line number equals its target index, not the input
            // line of any neighbour.
            LineClassificationNode insertLine = new LineClassificationNode();
            insertLine.LineNumber = (uint)targetLineIndex;
            insertLine.InputLineNumber = (uint)targetLineIndex;
            insertLine.LineContent = string.Empty;
            LinkedListNode<LineClassificationNode> lineNodeToUpdate = this._lineClassificationMatrix.First;
            // Finds the line that currently holds the target number. If none holds it, the new
            // line is appended at the end.
            while (lineNodeToUpdate != null)
            {
                if (lineNodeToUpdate.Value.LineNumber == targetLineIndex)
                {
                    break;
                }

                lineNodeToUpdate = lineNodeToUpdate.Next;
            }

            if (lineNodeToUpdate == null)
            {
                this._lineClassificationMatrix.AddLast(insertLine);
            }
            else
            {
                this._lineClassificationMatrix.AddBefore(lineNodeToUpdate, insertLine);
            }

            // Starts at the line that was displaced, so that line and all after it move up by one.
            // The inserted line keeps the target number.
            while (lineNodeToUpdate != null)
            {
                lineNodeToUpdate.Value.LineNumber++;
                lineNodeToUpdate = lineNodeToUpdate.Next;
            }
        }

        internal void RemoveLine(int targetLineIndex)
        {
            if (targetLineIndex < 0 && targetLineIndex < 0)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Remove line with invalid target position. Line index:{0}", targetLineIndex.ToString(CultureInfo.InvariantCulture)));
            }

            LinkedListNode<LineClassificationNode> lineNodeToRemove = this._lineClassificationMatrix.First;
            while (lineNodeToRemove != null)
            {
                if (lineNodeToRemove.Value.LineNumber == targetLineIndex)
                {
                    break;
                }

                lineNodeToRemove = lineNodeToRemove.Next;
            }

            if (lineNodeToRemove == null)
            {
                throw new InvalidOperationException("Line to be deleted not found: " + targetLineIndex.ToString(CultureInfo.InvariantCulture));
            }

            // Renumbering starts at the line being removed. That line leaves the list right after,
            // so in effect only the following lines move down by one.
            LinkedListNode<LineClassificationNode> lineNodeToUpdate = lineNodeToRemove;
            while (lineNodeToUpdate != null)
            {
                lineNodeToUpdate.Value.LineNumber--;
                lineNodeToUpdate = lineNodeToUpdate.Next;
            }

            this._lineClassificationMatrix.Remove(lineNodeToRemove);
        }

        /// <summary>
        /// re-calculate new line numbers after applied token position changes
        /// </summary>
        /// <param name="oldLineNumbers">The old line numbers.</param>
        /// <param name="positionChanges">The position changes.</param>
        /// <returns></returns>
        private static IEnumerable<uint> RecalculateLineNumbers(IEnumerable<uint> oldLineNumbers, IEnumerable<TokenPositionChange> positionChanges)
        {
            // Only LineAdd and LineRemove change numbering. TargetLineIndex must have a value for
            // both kinds, or Value throws.
            var lineAddedChanges = positionChanges.Where(change => change.ChangeType == TokenPositionChangeType.LineAdd).Select(change => change.TargetLineIndex.Value);
            var lineRemovedChanges = positionChanges.Where(change => change.ChangeType == TokenPositionChangeType.LineRemove).Select(change => change.TargetLineIndex.Value);
            List<uint> newLineNumbers = oldLineNumbers.ToList();
            List<uint> removedLinenNumbers = lineRemovedChanges.ToList();
            List<uint> addedLineNumbers = lineAddedChanges.ToList();
            // Every number at or above the lowest added line moves up by the number of added
            // lines at or below its new position. Then the added numbers are inserted. Example:
            // scope {0,1,2} with line 1 added becomes {0,2,3} plus 1, which is {0,1,2,3}.
            if (addedLineNumbers.Any())
            {
                uint minLineNumberOfAddedLine = addedLineNumbers.Min();

                // shift outdated line numbers in the newLineNumbers;
                List<uint> outdatedLineNumbers = newLineNumbers.Where(e => e >= minLineNumberOfAddedLine).ToList();
                // List.Remove drops only the first equal value, so duplicate numbers are handled
                // one at a time.
                outdatedLineNumbers.ForEach(outdatedLineNumber => newLineNumbers.Remove(outdatedLineNumber));
                IEnumerable<uint> incorectLineNumbers = outdatedLineNumbers.Select(outdatedLineNumber => ShiftAboveAddedLines(outdatedLineNumber, addedLineNumbers));
                newLineNumbers.AddRange(incorectLineNumbers);

                // add new line numbers to the newLineNumbers;
                newLineNumbers.AddRange(addedLineNumbers);

                // sort numbers list
                newLineNumbers.Sort();
            }

            // Numbers above a removed line move down by the count of removed lines below them, and
            // then the removed numbers are dropped. Example: {0,1,2,3} with line 2 removed becomes
            // {0,1,2,2}, then {0,1,2}.
            if (removedLinenNumbers.Any())
            {
                uint minLineNumberOfRemovedLine = removedLinenNumbers.Min();

                // remove outdated line numbers of the newLineNumbers;
                List<uint> outdatedLineNumbers = newLineNumbers.Where(e => e > minLineNumberOfRemovedLine && !removedLinenNumbers.Contains(e)).ToList();
                outdatedLineNumbers.ForEach(outdatedLineNumber => newLineNumbers.Remove(outdatedLineNumber));
                IEnumerable<uint> correctedLineNumbers = outdatedLineNumbers.Select(outdatedLineNumber => outdatedLineNumber - (uint)removedLinenNumbers.Count(r => r < outdatedLineNumber));
                newLineNumbers.AddRange(correctedLineNumbers);

                // remove removed line numbers of the newLineNumbers;
                removedLinenNumbers.ForEach(removedLineNumber => newLineNumbers.Remove(removedLineNumber));

                // sort numbers list
                newLineNumbers.Sort();
            }

            return newLineNumbers.AsEnumerable();
        }

        private static uint ShiftAboveAddedLines(uint lineNumber, List<uint> addedLineNumbers)
        {
            foreach (uint addedLineNumber in addedLineNumbers.OrderBy(e => e))
            {
                if (addedLineNumber <= lineNumber)
                {
                    lineNumber++;
                }
            }

            return lineNumber;
        }

        /// <summary>
        /// Constructs the matrix.
        /// </summary>
        /// <param name="inputLines">The input lines.</param>
        /// <returns>matrix containing classification probabilities</returns>
        private static LinkedList<LineClassificationNode> ConstructMatrix(IEnumerable<StandardizeInputLine> inputLines)
        {
            LinkedList<LineClassificationNode> lineClassificationMatrix = new LinkedList<LineClassificationNode>();
            uint lineIndex = 0;
            foreach (StandardizeInputLine lineValue in inputLines)
            {
                var lineClassificationNode = new LineClassificationNode();
                lineClassificationNode.LineNumber = lineIndex;
                lineClassificationNode.InputLineNumber = lineIndex;
                lineClassificationNode.LineContent = lineValue.Value;
                lineClassificationNode.UserInfluenceType = lineValue.InfluenceType;
                lineClassificationNode.IsExplicitClassification = lineValue.IsExplicitClassification;

                // An explicit name fixes the line's classification. Otherwise the name is only
                // kept as a user hint in UserInfluenceClassification.
                if (lineValue.IsExplicitClassification)
                {
                    lineClassificationNode.Classification = lineValue.Name;
                    lineClassificationNode.UserInfluenceClassification = string.Empty;
                }
                else
                {
                    lineClassificationNode.Classification = string.Empty;
                    lineClassificationNode.UserInfluenceClassification = lineValue.Name;
                }

                lineClassificationMatrix.AddLast(lineClassificationNode);
                lineIndex++;
            }

            return lineClassificationMatrix;
        }

        /// <summary>
        /// Updates the index of the token.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="referenceToken">The reference token.</param>
        /// <param name="sourceTargetIndexDifference">The source target index difference.</param>
        private static void UpdateTokenPosition(Token token, Token referenceToken, int sourceTargetIndexDifference)
        {
            // The token position kind is kept as it is. Only the word index is shifted.
            token.SetWordPosition(token.WordPosition + sourceTargetIndexDifference, token.TokenPosition);
            // Character positions only change for partial tokens. Whole-word moves stop here.
            if (referenceToken == null || !referenceToken.IsPartialToken)
            {
                return;
            }

            // Character positions are rebased to be 1-based within the moved fragment. Example:
            // reference starting at character 5 and a token at character 7 give 7 - 5 + 1 = 3.
            if (token.CharacterPosition == referenceToken.CharacterPosition && token.CharacterEndPosition == referenceToken.CharacterEndPosition)
            {
                // A token that covers exactly the reference fragment becomes the whole word on its
                // new line.
                token.SetCharacterPosition(1, TokenPosition.Start | TokenPosition.End);
            }
            else if (token.CharacterPosition == referenceToken.CharacterPosition)
            {
                token.SetCharacterPosition(1, TokenPosition.Start);
            }
            else if (token.CharacterEndPosition == referenceToken.CharacterEndPosition)
            {
                int characterDelta = token.CharacterPosition - referenceToken.CharacterPosition + 1;
                token.SetCharacterPosition(characterDelta, TokenPosition.End);
            }
            else
            {
                int characterDelta = token.CharacterPosition - referenceToken.CharacterPosition + 1;
                token.SetCharacterPosition(characterDelta, TokenPosition.Middle);
            }
        }

        /// <summary>
        /// caluclate word position for tokens which are on new line
        /// </summary>
        /// <param name="tokenPositionChanges">The token position changes.</param>
        private void UpdateTokenPositionsOfAffectedLines(IEnumerable<TokenPositionChange> tokenPositionChanges)
        {
            // Removed lines are skipped because they are dropped right after this step.
            var affectedLineIndexes = tokenPositionChanges.Where(e => e.ChangeType != TokenPositionChangeType.LineRemove)
                                                          .Select(change => change.TargetLineIndex.Value);
            foreach (LineClassificationNode line in this._lineClassificationMatrix.Where(line => affectedLineIndexes.Contains(line.LineNumber)))
            {
                line.UpdateTokenPositions();
            }
        }

        /// <summary>
        /// Clears the probabilities of affected lines.
        /// </summary>
        /// <param name="tokenPositionChanges">The token position changes.</param>
        private void ClearProbabilitiesOfAffectedLines(IEnumerable<TokenPositionChange> tokenPositionChanges)
        {
            // Both source and target lines count as affected, and changes without a line index are
            // ignored.
            var affectedLineIndexes = tokenPositionChanges.Where(change => change.ChangeType == TokenPositionChangeType.LineAdd ||
                                                                          change.ChangeType == TokenPositionChangeType.TokenMove ||
                                                                          change.ChangeType == TokenPositionChangeType.TokenRemove)
                                                                .SelectMany(change => new uint?[] { change.SourceLineIndex, change.TargetLineIndex })
                                                                  .Where(e => e.HasValue)
                                                                  .Select(e => e.Value);

            // Each affected line is wiped completely here and then rebuilt by the moves that
            // follow.
            foreach (LineClassificationNode line in this._lineClassificationMatrix.Where(line => affectedLineIndexes.Contains(line.LineNumber)))
            {
                line.LineContent = string.Empty;
                line.ClearProbabilities();
                line.ClearTokens();
            }
        }

		private void LogClassificationProbability(StringBuilder logBuilder, IOrderedEnumerable<LineClassificationNode> lineProbabilitiesByLines, ClassificationProbabilityType? probabilityType = null)
		{
			logBuilder.AppendLine();
            string probabilityTypeDescription = probabilityType != null ? probabilityType.ToString() : "Total probability";
			logBuilder.AppendFormat("{0}:", probabilityTypeDescription).AppendLine();
			logBuilder.Append("  ");
			foreach (var classificationDefinition in this._lineClassificationDefinitionList)
			{
				// Names are cut to 9 characters so that each column in the width-10 layout keeps
				// at least one space of padding. Example: "StreetAddress" prints as "StreetAdd".
				logBuilder.AppendFormat("{0,10}", classificationDefinition.Length < 10 ? classificationDefinition : classificationDefinition.Substring(0, 9));
			}

			logBuilder.AppendLine();

			foreach (LineClassificationNode lineData in lineProbabilitiesByLines)
			{
				// Line numbers are right-aligned in 2 characters, so the table lines up for up to
				// 100 lines.
				logBuilder.AppendFormat("{0,2}", lineData.LineNumber);
				foreach (var classificationDefinition in this._lineClassificationDefinitionList)
				{
					int? totalProbability = null;
					if (probabilityType != null)
					{
						totalProbability = lineData.GetTotalProbability(classificationDefinition, probabilityType.Value);
					}
					else
					{
						totalProbability = lineData.GetTotalProbability(classificationDefinition);
					}
	
					// A null probability prints as 10 blanks, which sets "no value" apart from 0.
					logBuilder.AppendFormat("{0,10}", totalProbability); // line probability
				}
	
				logBuilder.AppendLine();
			}
		}
        #endregion
    }
}
