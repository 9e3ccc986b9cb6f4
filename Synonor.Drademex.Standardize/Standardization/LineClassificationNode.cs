/*
 * Holds the working state of one input line during standardization. That state is its text, two
 * line numbers and the chosen classification. It also holds probability entries keyed by
 * probability type and classification name, plus four token stores: found tokens, contributing
 * tokens, token lists per transformation key, and one best-fit token per gazetteer type. The
 * content methods address words by zero-based index, while tokens carry one-based word positions,
 * so the range-based token lookups and removals add one to each index before comparing. After the
 * text is edited, UpdateTokenPositions recomputes token start, middle and end flags from the new
 * word count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Synonor.Drademex.Standardize.Model;

namespace Synonor.Drademex.Standardize.Standardization
{
    internal class LineClassificationNode : ICloneable
    {
        /// <summary>
        /// Single space put between pieces whenever the content methods rejoin the line, whatever
        /// separator stood there before; trimming uses TokenizationHelper.WordSeparator instead.
        /// </summary>
        internal const string WORD_SEPARATOR = " ";

        private string _classification;

        private string _lineContent;

        private string _userInfluenceClassification;

        private uint _lineNumber;

        private uint _inputLineNumber;

        private bool _isExplicitClassification;

        private UserInfluenceType _userInfluenceType;

        /// <summary>
        /// UpdateProbability and SetProbability add an entry only when none exists for the type and
        /// name pair, so each pair normally has at most one entry.
        /// </summary>
        private List<ClassificationProbability> _classificationProbability;

        private List<Token> _contributingTokens;

        private List<Token> _foundTokens;

        /// <summary>
        /// A key appears on the first AddTransformationTokens call for it and disappears through
        /// ClearTransformationTokens or ClearTokens.
        /// </summary>
        private Dictionary<string, List<Token>> _transformationTokens;

        /// <summary>
        /// Holds at most one token per gazetteer type; ClearTokens leaves this map alone.
        /// </summary>
        private Dictionary<string, Token> _gazetteerBestFitTokens;

        /// <summary>
        /// Creates every collection empty so the accessors and add methods can use them without
        /// null checks.
        /// </summary>
        public LineClassificationNode()
        {
            _contributingTokens = new List<Token>();
            _classificationProbability = new List<ClassificationProbability>();
            _foundTokens = new List<Token>();
            _transformationTokens = new Dictionary<string, List<Token>>(3);
            _gazetteerBestFitTokens = new Dictionary<string, Token>();
        }

        #region Properties

        public string LineContent
        {
            get { return _lineContent; }
            set { _lineContent = value; }
        }

        public uint LineNumber
        {
            get { return _lineNumber; }
            set { _lineNumber = value; }
        }

        public uint InputLineNumber
        {
            get { return _inputLineNumber; }
            set { _inputLineNumber = value; }
        }

        public string Classification
        {
            get { return _classification; }
            set { _classification = value; }
        }

        /// <summary>
        /// Exposes the live list, not a copy, so enumerating it while adding or removing
        /// contributing tokens on this node makes List throw.
        /// </summary>
        public IEnumerable<Token> ContributtedToken
        {
            get { return _contributingTokens; }
        }

        public IEnumerable<Token> FoundToken
        {
            get { return _foundTokens; }
        }

        public IEnumerable<string> TransformationTokenKeys
        {
            get { return _transformationTokens.Keys.AsEnumerable(); }
        }

        public string UserInfluenceClassification
        {
            get { return _userInfluenceClassification; }
            set { _userInfluenceClassification = value; }
        }

        public UserInfluenceType UserInfluenceType
        {
            get { return _userInfluenceType; }
            set { _userInfluenceType = value; }
        }

        public IEnumerable<ClassificationProbability> ClassificationProbabilities
        {
            get { return _classificationProbability; }
        }

        public bool IsExplicitClassification
        {
            get { return _isExplicitClassification; }
            set { _isExplicitClassification = value; }
        }

        public bool IsClassified
        {
            get { return !String.IsNullOrEmpty(_classification); }
        }
        #endregion

        /// <summary>
        /// Adds probability to the existing entry for the pair, or creates the entry with
        /// probability as its starting value, and returns the result. Example: an entry holding 10
        /// plus 5 returns 15; with no entry, 5 creates one and returns 5.
        /// </summary>
        public int UpdateProbability(ClassificationProbabilityType type, string classificationName, int probability)
        {
            var classificationProbabilities = _classificationProbability.Where(item => item.ProbabilityType.Equals(type) && item.Name.Equals(classificationName));
            var count = classificationProbabilities.Count();
            ClassificationProbability classificationProbability;
            switch (count)
            {
                case 0:
                    classificationProbability = new ClassificationProbability(classificationName, type, probability);
                    _classificationProbability.Add(classificationProbability);
                    break;
                case 1:
                    classificationProbability = classificationProbabilities.First();
                    classificationProbability.Value += probability;
                    break;
                default:
                    throw new InvalidOperationException("More than one classification probability found within the same type");
            }

            return classificationProbability.Value;
        }

        /// <summary>
        /// Same lookup as UpdateProbability, but it overwrites the value instead of adding to it.
        /// </summary>
        public void SetProbability(ClassificationProbabilityType type, string classificationName, int probability)
        {
            var classificationProbabilities = _classificationProbability.Where(item => item.ProbabilityType.Equals(type) && item.Name.Equals(classificationName));
            var count = classificationProbabilities.Count();
            ClassificationProbability classificationProbability;
            switch (count)
            {
                case 0:
                    classificationProbability = new ClassificationProbability(classificationName, type, probability);
                    _classificationProbability.Add(classificationProbability);
                    break;
                case 1:
                    classificationProbability = classificationProbabilities.First();
                    classificationProbability.Value = probability;
                    break;
                default:
                    throw new InvalidOperationException("More than one classification probability found within the same type");
            }
        }

        /// <summary>
        /// Removes every entry for the pair; a pair with no entry is a no-op.
        /// </summary>
        public void RemoveProbability(ClassificationProbabilityType type, string classificationName)
        {
            _classificationProbability.RemoveAll(
                item => item.ProbabilityType.Equals(type) && item.Name.Equals(classificationName));
        }

        /// <summary>
        /// Unlike GetTotalProbability, this throws when there is no entry rather than returning
        /// null.
        /// </summary>
        public int GetContributedProbability(ClassificationProbabilityType type, string classificationName)
        {
            var classificationProbabilities = _classificationProbability.Where(item => item.ProbabilityType.Equals(type) && item.Name.Equals(classificationName));
            var count = classificationProbabilities.Count();
            switch (count)
            {
                case 0:
                    throw new InvalidOperationException("Classification Probability Not Found");
                case 1:
                    return classificationProbabilities.First().Value;
                default:
                    throw new InvalidOperationException("More than one classification probability found within the same type");
            }
        }

        /// <summary>
        /// Sums the entries for each classification name across all probability types. Example:
        /// A/10 and A/5 under two types plus B/3 give A = 15 and B = 3, the same as
        /// GetAllClassificationTotalProbability.
        /// </summary>
        public Dictionary<string, int> GetLineClassificationProbability()
        {
            return
                _classificationProbability.GroupBy(item => item.Name).
                    Select(result => new { ClassificationName = result.Key, TotalClassifaction = result.Sum(item => item.Value) }).
                    ToDictionary(item => item.ClassificationName, item => item.TotalClassifaction);
        }

        /// <summary>
        /// Returns null when no entry exists for the name, so callers can tell an unscored
        /// classification from one whose entries sum to zero.
        /// </summary>
        public int? GetTotalProbability(string classificationName)
        {
            var items = _classificationProbability.Where(item => item.Name.Equals(classificationName)).ToList();
            return items.Count.Equals(0) ? null : (int?)items.Sum(item => item.Value);
        }

        public int? GetTotalProbability(string classificationName, ClassificationProbabilityType probabilityType)
        {
            var items = _classificationProbability.Where(item => item.Name.Equals(classificationName) && item.ProbabilityType.Equals(probabilityType)).ToList();
            return items.Count.Equals(0) ? null : (int?)items.Sum(item => item.Value);
        }

        public Dictionary<string, int> GetAllClassificationTotalProbability()
        {
            return _classificationProbability.GroupBy(item => item.Name).ToDictionary(item => item.Key, item => item.Sum(x => x.Value));
        }

        public void AddFoundToken(Token tokenToAdd)
        {
            _foundTokens.Add(tokenToAdd);
        }

        public void AddFoundToken(IEnumerable<Token> tokensToAdd)
        {
            _foundTokens.AddRange(tokensToAdd);
        }

        public IEnumerable<Token> FindFoundToken(int startIndex, int endIndex, Token tokenToMove)
        {
            return FindToken(startIndex, endIndex, tokenToMove, _foundTokens);
        }

        /// <summary>
        /// Removes each found token covering the one-based position: it starts there, or it starts
        /// earlier and WordPosition plus Length goes past it. Example: a token at 2 with Length 3
        /// goes for positions 2 to 4 but not for 5. Matches are collected first because removing
        /// from a List while enumerating it throws.
        /// </summary>
        public bool RemoveFoundToken(int tokenPosition)
        {
            bool tokenRemoved = false;
            var tokensToDelete = new List<Token>();
            foreach (var token in _foundTokens)
            {
                if (token.WordPosition == tokenPosition ||
                    token.WordPosition < tokenPosition && (token.Length + token.WordPosition) > tokenPosition)
                {
                    tokensToDelete.Add(token);
                }
            }
            foreach (var tokenToDelete in tokensToDelete)
            {
                _foundTokens.Remove(tokenToDelete);
                tokenRemoved = true;
            }
            return tokenRemoved;
        }

        public Token AddContributedToken(Token tokenToAdd)
        {
            _contributingTokens.Add(tokenToAdd);

            return tokenToAdd;
        }

        public IEnumerable<Token> FindContributedToken(int startIndex, int endIndex, Token tokenToMove)
        {
            return FindToken(startIndex, endIndex, tokenToMove, _contributingTokens);
        }

        public void AddContributedToken(IEnumerable<Token> tokensToAdd)
        {
            _contributingTokens.AddRange(tokensToAdd);
        }

        public Token AddContributedToken(string name, string patternValue, string content, TokenPosition inputPosition, int tokenPosition, int probability, Event tokenEvent)
        {
            var tokenToAdd = new Token(name, patternValue, content, inputPosition, tokenPosition, probability,
                tokenEvent);
            AddContributedToken(tokenToAdd);
            return tokenToAdd;
        }

        /// <summary>
        /// Removes contributing tokens starting at or after the one-based position and keeps found
        /// and transformation tokens. The loop runs over a ToList snapshot so removal inside it is
        /// allowed.
        /// </summary>
        public void RemoveTokens(uint position)
        {
            if (_contributingTokens != null)
                foreach (var token in _contributingTokens.ToList())
                {
                    if (token.WordPosition >= position)
                        _contributingTokens.Remove(token);
                }
        }

        /// <summary>
        /// Removes every token that overlaps the zero-based word range in any way, from found,
        /// contributing and each transformation list.
        /// </summary>
        public void RemoveTokens(int removalStartIndex, int removalEndIndex)
        {
            var removalStartPosition = removalStartIndex + 1;
            var removalEndPosition = removalEndIndex + 1;

            // The first part is true when the token's start or end falls inside the range,
            // boundaries included; the second catches tokens enclosing the whole range. Example:
            // indices 1 to 2 become positions 2 to 3, so tokens at 1-2, 3-5 and 1-4 go and one at
            // 4-5 stays.
            Predicate<Token> removePredicate = token =>
                !(token.WordPosition != removalStartPosition &&
                  token.WordPosition != removalEndPosition &&
                  token.WordEndPosition != removalStartPosition &&
                  token.WordEndPosition != removalEndPosition &&
                  (token.WordPosition < removalStartPosition ||
                   token.WordPosition > removalEndPosition) &&
                  (token.WordEndPosition < removalStartPosition ||
                   token.WordEndPosition > removalEndPosition)) ||
                (token.WordPosition < removalStartPosition &&
                 token.WordEndPosition > removalEndPosition);

            _foundTokens.RemoveAll(removePredicate);
            _contributingTokens.RemoveAll(removePredicate);

            foreach (var key in TransformationTokenKeys)
            {
                _transformationTokens[key].RemoveAll(removePredicate);
            }
        }

        /// <summary>
        /// Probability entries and gazetteer best-fit tokens are kept.
        /// </summary>
        public void ClearTokens()
        {
            _foundTokens.Clear();
            _contributingTokens.Clear();
            _transformationTokens.Clear();
        }

        /// <summary>
        /// Deletes words startIndex to endIndex, zero-based and inclusive, from the text only;
        /// tokens are left as they are. The checks run in this order: whole line, a range touching
        /// neither end, then one touching the start, then one touching the end.
        /// </summary>
        public void RemoveContent(int startIndex, int endIndex)
        {
            var lineWords = TokenizationHelper.ParseToWords(_lineContent);
            var lastWordIndex = lineWords.Length - 1;

            var allWordsInSelection = (endIndex - startIndex + 1) == lineWords.Length;
            var atBeginning = startIndex.Equals(0);
            var atEnd = endIndex.Equals(lastWordIndex);
            var inMiddle = !atBeginning && !atEnd;

            if (allWordsInSelection)
            {
                _lineContent = string.Empty;
            }
            else if (inMiddle)
            {
                // The text is split at startIndex + 1, and the remainder is split at the selection
                // length plus one. The head of the first split and the tail of the second are
                // rejoined. Example: removing indices 1 to 2 splits at 2, then at 3.
                var firstSplitIndex = startIndex + 1;
                var beginningLine = TokenizationHelper.SplitContent(_lineContent, firstSplitIndex);

                var secondSplitIndex = ((endIndex - startIndex) + 1) + 1;
                var endLine = TokenizationHelper.SplitContent(beginningLine[1], secondSplitIndex);

                _lineContent =
                    string.Join(WORD_SEPARATOR, new[] { beginningLine[0], endLine[1] }).Trim(
                        TokenizationHelper.WordSeparator);
            }
            else if (atBeginning)
            {
                // Walks separators until the one after word endIndex, then keeps the text from
                // there. Example: in "A B C D" with endIndex 1, the separators found are at 1 and
                // 3, giving "C D".
                for (int index = 0, wordIndex = 0;
                     wordIndex.Equals(endIndex) || index > -1;
                     wordIndex++)
                {
                    index = _lineContent.IndexOfAny(TokenizationHelper.WordSeparator, index + 1);
                    if (wordIndex.Equals(endIndex))
                    {
                        _lineContent =
                            _lineContent.Substring(index).Trim(TokenizationHelper.WordSeparator);
                        break;
                    }
                }
            }
            else if (atEnd)
            {
                // Stops at the separator before word startIndex and keeps the text before it.
                // Example: in "A B C D" with startIndex 2 the loop reaches 3, giving "A B".
                for (int index = 0, wordIndex = 0;
                     wordIndex.Equals(endIndex) || index > -1;
                     wordIndex++)
                {
                    if (wordIndex.Equals(startIndex))
                    {
                        _lineContent =
                            _lineContent.Substring(0, index).Trim(TokenizationHelper.WordSeparator);
                        break;
                    }
                    index = _lineContent.IndexOfAny(TokenizationHelper.WordSeparator, index + 1);
                }
            }
        }

        /// <summary>
        /// Returns words startIndex to endIndex, zero-based and inclusive, keeping the original
        /// separators between them. Separator index k - 1 is used as the position just before word
        /// k.
        /// </summary>
        public string GetContent(int startIndex, int endIndex)
        {
            var lineWords = TokenizationHelper.ParseToWords(_lineContent); var count = lineWords.Length;
            // Handled directly because the end calculation below reads the separator before
            // endIndex, and word 0 has none.
            if (startIndex.Equals(endIndex) && startIndex.Equals(0))
            {
                return lineWords[0];
            }

            var indexes = TokenizationHelper.GetSeparatorIndexes(_lineContent);
            var startCharacterPos = startIndex.Equals(0) ? 0 : indexes[startIndex - 1] + 1;
            var lastWord = lineWords[endIndex];
            // Example: in "A BB C", with separators at 1 and 4, indices 1 to 1 give a start of 2
            // and an end of 1 + 2 = 3, so the result is "BB".
            var lastWordEnd = endIndex.Equals(count - 1)
                ? _lineContent.Length - 1
                : indexes[endIndex - 1] + lastWord.Length;
            var length = lastWordEnd - startCharacterPos + 1;
            return _lineContent.Substring(startCharacterPos, length);
        }

        /// <summary>
        /// Makes the inserted text start at zero-based word index startIndex. An index equal to the
        /// word count appends the text, and a larger one throws. Tokens are not moved.
        /// </summary>
        public void InsertContent(int startIndex, string insertionContent)
        {
            var lineWords = TokenizationHelper.ParseToWords(_lineContent);
            if (startIndex > lineWords.Length)
            {
                throw new InvalidOperationException("Insertion of content at wrong index.");
            }
            if (String.IsNullOrEmpty(_lineContent))
            {
                _lineContent = insertionContent;
                return;
            }

            var atBeginning = startIndex.Equals(0);
            if (startIndex.Equals(lineWords.Length))
            {
                _lineContent = string.Join(WORD_SEPARATOR, new[] { _lineContent, insertionContent });
            }
            else if (atBeginning)
            {
                _lineContent = string.Join(WORD_SEPARATOR, new[] { insertionContent, _lineContent });
            }
            else
            {
                // Drops the separator before word startIndex and rejoins with single spaces.
                // Example: "A B C" with startIndex 1 and "X" gives "A X B C".
                var indexes = TokenizationHelper.GetSeparatorIndexes(_lineContent);
                var beginningEndIndex = indexes[startIndex - 1];
                var startLineContent = _lineContent.Substring(0, beginningEndIndex);
                var endLineContent = _lineContent.Substring(beginningEndIndex + 1);
                _lineContent = string.Join(WORD_SEPARATOR,
                    new[] { startLineContent, insertionContent, endLineContent });
            }
        }

        public void ClearProbabilities()
        {
            _classificationProbability.Clear();
        }

        /// <summary>
        /// Copies the scalar line data and rebuilds the probability and token lists from each
        /// item's Clone, so list changes on the copy do not affect this node.
        /// </summary>
        public object Clone()
        {
            LineClassificationNode clone = new LineClassificationNode();

            clone.LineContent = LineContent;
            clone.LineNumber = LineNumber;
            clone.InputLineNumber = InputLineNumber;
            clone.UserInfluenceClassification = UserInfluenceClassification;
            clone.UserInfluenceType = UserInfluenceType;
            clone.IsExplicitClassification = IsExplicitClassification;

            if (_classificationProbability != null)
            {
                List<ClassificationProbability> cloneProbabilityList = new List<ClassificationProbability>();

                foreach (ClassificationProbability classProbability in _classificationProbability)
                {
                    cloneProbabilityList.Add((ClassificationProbability)classProbability.Clone());
                }

                clone._classificationProbability = cloneProbabilityList;
            }

            clone._contributingTokens = _contributingTokens.Select(token => token.Clone() as Token).ToList();

            clone._foundTokens = _foundTokens.Select(token => token.Clone() as Token).ToList();

            foreach (var key in _transformationTokens.Keys)
            {
                clone.AddTransformationTokens(key, _transformationTokens[key].Select(token=>token.Clone() as Token));
            }

            return clone;
        }

        /// <summary>
        /// The first call for a key stores a new list built from the sequence; later calls for the
        /// same key append to it.
        /// </summary>
        public void AddTransformationTokens(string transformationKey, IEnumerable<Token> bestFitTokens)
        {
            if (!_transformationTokens.ContainsKey(transformationKey))
            {
                _transformationTokens.Add(transformationKey, bestFitTokens.ToList());
            }
            else
            {
                _transformationTokens[transformationKey].AddRange(bestFitTokens);
            }
        }

        /// <summary>
        /// An unknown key yields an empty sequence instead of throwing.
        /// </summary>
        public IEnumerable<Token> FindTransformationToken(string transformationKey, int startIndex, int endIndex, Token tokenToMove)
        {
            return _transformationTokens.ContainsKey(transformationKey)
                ? FindToken(startIndex, endIndex, tokenToMove, _transformationTokens[transformationKey])
                : Enumerable.Empty<Token>();
        }

        public void ClearTransformationTokens(string transformationKey)
        {
            if (_transformationTokens.ContainsKey(transformationKey))
            {
                _transformationTokens.Remove(transformationKey);
            }
        }

        /// <summary>
        /// Returns the stored list itself, so callers see later changes to it.
        /// </summary>
        public IEnumerable<Token> GetTransformationTokens(string transformationKey)
        {
            return _transformationTokens.ContainsKey(transformationKey)
                ? _transformationTokens[transformationKey]
                : Enumerable.Empty<Token>();
        }

        public void AddGazetteerBestFitToken(string gazetteerType, Token bestFitTokens)
        {
            if (!_gazetteerBestFitTokens.ContainsKey(gazetteerType))
            {
                _gazetteerBestFitTokens.Add(gazetteerType, bestFitTokens);
            }
            else
            {
                _gazetteerBestFitTokens[gazetteerType] = bestFitTokens;
            }
        }

        public Token GetGazetteerBestFitToken(string gazetteerType)
        {
            return _gazetteerBestFitTokens.ContainsKey(gazetteerType) ? _gazetteerBestFitTokens[gazetteerType] : null;
        }

        #region Private helper methods
        /// <summary>
        /// Converts the zero-based range to one-based positions and returns clones of the tokens
        /// lying fully inside it. Example: indices 0 to 1 become positions 1 to 2, so a token at
        /// 2-2 matches and one at 2-3 does not.
        /// </summary>
        private static IEnumerable<Token> FindToken(int startIndex, int endIndex, Token tokenToMove, IEnumerable<Token> tokens)
        {
            var startPosition = startIndex + 1;
            var endPosition = endIndex + 1;
            // A partial tokenToMove further restricts matches to tokens within its character span.
            if (tokenToMove != null && tokenToMove.IsPartialToken)
            {
                return tokens.Where(t => t.WordPosition >= startPosition && t.WordEndPosition <= endPosition && t.CharacterPosition >= tokenToMove.CharacterPosition && t.CharacterEndPosition <= tokenToMove.CharacterEndPosition).Select(t=>t.Clone() as Token).ToList();
            }
            return tokens.Where(token => token.WordPosition >= startPosition && token.WordEndPosition <= endPosition).Select(token => token.Clone() as Token).ToList();
        }

        /// <summary>
        /// Example with four words: a whole token at 1-4 gets Start and End, one at 2-4 gets End,
        /// and one at 2-3 gets Middle.
        /// </summary>
        private static void UpdateTokenPosition(Token token, int wordCount)
        {
            if (token.WordPosition.Equals(1) && token.WordEndPosition.Equals(wordCount))
            {
                if(token.IsPartialToken)
                    token.TokenPosition = token.PartialTokenPosition;
                else
                    token.TokenPosition = TokenPosition.Start | TokenPosition.End;
            }
            else if (token.WordPosition.Equals(1))
            {
                // A partial token whose PartialTokenPosition has End turns into Middle; any other
                // partial position is copied as it is.
                if (token.IsPartialToken)
                {
                    if (token.PartialTokenPosition.HasFlag(TokenPosition.End))
                        token.TokenPosition = TokenPosition.Middle;
                    else
                        token.TokenPosition = token.PartialTokenPosition;
                }
                else
                {
                    token.TokenPosition = TokenPosition.Start;
                }
            }
            else if (token.WordEndPosition.Equals(wordCount))
            {
                // Mirrors the line-start case: a partial position with Start turns into Middle.
                if (token.IsPartialToken)
                {
                    if (token.PartialTokenPosition.HasFlag(TokenPosition.Start))
                        token.TokenPosition = TokenPosition.Middle;
                    else
                        token.TokenPosition = token.PartialTokenPosition;
                }
                else
                {
                    token.TokenPosition = TokenPosition.End;
                }
            }
            else
            {
                token.TokenPosition = TokenPosition.Middle;
            }
        }

        #endregion 

        /// <summary>
        /// Call this after the content methods change the text. It covers found, contributing and
        /// transformation tokens.
        /// </summary>
        public void UpdateTokenPositions()
        {
            var wordCount = TokenizationHelper.ParseToWords(_lineContent).Length;

            foreach (var foundToken in FoundToken)
            {
                UpdateTokenPosition(foundToken, wordCount);
            }
            foreach (var contributedToken in ContributtedToken)
            {
                UpdateTokenPosition(contributedToken, wordCount);
            }
            foreach (var key in _transformationTokens.Keys)
            {
                foreach (var token in _transformationTokens[key])
                {
                    UpdateTokenPosition(token, wordCount);
                }
            }
        }

        /// <summary>
        /// Builds a multi-line text dump. Probability entries are sorted by type, and found tokens
        /// follow the contributed ones, sorted by word position.
        /// </summary>
        public override string ToString()
        {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.AppendLine();
            strBuilder.AppendFormat("Content: {0}", LineContent);
            strBuilder.AppendLine();
            strBuilder.AppendFormat("Classification: {0}", Classification);
            strBuilder.AppendLine();
            strBuilder.AppendFormat("Line Number: {0}", LineNumber);
            strBuilder.AppendLine();
            strBuilder.AppendLine("Probability Contributor");

            foreach (var probability in _classificationProbability.OrderBy(item => item.ProbabilityType))
            {
                strBuilder.AppendLine(probability.ToString());
            }
            strBuilder.AppendLine("Total Probability by Classification");
            foreach (var totalProbability in GetAllClassificationTotalProbability())
            {
                strBuilder.AppendFormat("Classification:{0}, Total Probability:{1}", totalProbability.Key, totalProbability.Value);
                strBuilder.AppendLine();
            }

            strBuilder.AppendLine("Contributed Token");
            foreach (var token in _contributingTokens)
            {
                strBuilder.AppendLine(token.ToString());
            }
            foreach (var token in _foundTokens.OrderBy(item => item.WordPosition))
            {
                strBuilder.AppendLine(token.ToString());
            }
            return strBuilder.ToString();
        }
    }
}
