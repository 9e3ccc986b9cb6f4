/*
 * Holds the mutable state of one standardization run: a line probability matrix seeded from
 * classification names and input lines, a country probability matrix, isolated tokens, atomic
 * components, events and lines derived from gazetteer lookups. Most members forward straight to
 * LineProbabilityMatrix or CountryMatrix, so line numbering, ranges and null results follow those
 * types. The isolated-token list and the name-keyed _isolatedTokenLines dictionary are changed
 * together by AddIsolatedTokens and TryRemoveIsolatedToken. Getters hand out read-only wrappers
 * over the live collections, so later changes show through them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Synonor.Drademex.Standardize.Model;
using Synonor.Drademex.Standardize.Normalization;

namespace Synonor.Drademex.Standardize.Standardization
{
    internal class StandardizeWorkInProgress : IStandardizeWorkInProgress
    {
        private List<ClassifiedLineItem> _atomicComponents;
        private LineProbabilityMatrix _lineProbabilityMatrix;
        private List<Token> _isolatedTokens;
        private CountryMatrix _countryMatrix;
        private CountryDetail _countrySpotted;
        /// <summary>
        /// Each event is paired with the runtime type of the sender passed to AddEvent.
        /// </summary>
        private List<KeyValuePair<Type, StandardizeEvent>> _eventList;
        /// <summary>
        /// Keys are token names compared ignoring case, so two isolated tokens whose names differ
        /// only by case cannot both be recorded; the second Add throws ArgumentException.
        /// </summary>
        private Dictionary<string, LineClassificationNode> _isolatedTokenLines;
        /// <summary>
        /// Maps each derived line node to its normalized value. In the single-postcode case of
        /// AddDerivedGazetteerLine, two nodes share one NormalizationProperty instance.
        /// </summary>
        private Dictionary<LineClassificationNode, NormalizationProperty> _derivedGazetteerLines;

        public StandardizeWorkInProgress(IEnumerable<string> lineClassificationDefinitionList, IEnumerable<StandardizeInputLine> lineValueList)
        {
            _atomicComponents = new List<ClassifiedLineItem>();
            // The line matrix is built once here. Later structural changes go through
            // InsertLineAfter, RemoveLine, SplitLine, ApplyTokenPositionChanges and
            // TryManipulateLines.
            _lineProbabilityMatrix = new LineProbabilityMatrix(lineClassificationDefinitionList, lineValueList);
            _countryMatrix = new CountryMatrix();
            _eventList = new List<KeyValuePair<Type, StandardizeEvent>>();
            _isolatedTokens = new List<Token>();
            _isolatedTokenLines = new Dictionary<string, LineClassificationNode>(StringComparer.OrdinalIgnoreCase);
            _derivedGazetteerLines = new Dictionary<LineClassificationNode, NormalizationProperty>();
        }

        /// <summary>
        /// AsReadOnly returns a view, so tokens added after this call are visible through the
        /// returned collection.
        /// </summary>
        public ReadOnlyCollection<Token> IsolatedTokens
        {
            get
            {
                return _isolatedTokens.AsReadOnly();
            }
        }

        public ReadOnlyDictionary<string, LineClassificationNode> IsolatedTokenLines
        {
            get
            {
                // A new wrapper is created on each call, but it reads the same dictionary that
                // AddIsolatedTokens and TryRemoveIsolatedToken change.
                return new ReadOnlyDictionary<string, LineClassificationNode>(_isolatedTokenLines);
            }
        }

        public ReadOnlyDictionary<LineClassificationNode, NormalizationProperty> DerivedGazetteerLines
        {
            get
            {
                return new ReadOnlyDictionary<LineClassificationNode, NormalizationProperty>(_derivedGazetteerLines);
            }
        }

        public CountryDetail CountrySpotted
        {
            get
            {
                return _countrySpotted;
            }
            set
            {
                _countrySpotted = value;
            }
        }

        public int UpdateCountryProbability(string countryCode, int amount, int line, CountryProbabilityType probabilityType)
        {
            return _countryMatrix.ChangeProbability(countryCode, amount, line, probabilityType);
        }

        /// <summary>
        /// This per-line overload returns a plain int. Only the overload without a line number, and
        /// GetTotalCountryProbability, return int? and can report null.
        /// </summary>
        public int GetCountryProbability(string countryCode, int line, CountryProbabilityType probabilityType)
        {
            return _countryMatrix.GetProbability(countryCode, line, probabilityType);
        }

        public int? GetCountryProbability(string countryCode, CountryProbabilityType probabilityType)
        {
            return _countryMatrix.GetProbability(countryCode, probabilityType);
        }

        public int? GetTotalCountryProbability(string countryCode)
        {
            return _countryMatrix.GetTotalCountryProbability(countryCode);
        }

        public LineCountryProbability[] GetCountryMatrix()
        {
            return _countryMatrix.GetCountryMatrix();
        }

        public void InsertLineAfter(uint lineNumber)
        {
            _lineProbabilityMatrix.InsertLineAfter(lineNumber);
        }

        public void RemoveLine(uint lineNumber)
        {
            _lineProbabilityMatrix.RemoveLine(lineNumber);
        }

        /// <summary>
        /// Update probability for the specified line
        /// </summary>
        /// <param name="lineNumber">Position of line to update, position start from 1</param>
        /// <param name="classificationName">Name of the classification, e.g. AddressLine1</param>
        /// <param name="probability">Probability add to matrix cell</param>
        /// <param name="type">Type of probability to be updated</param>
        /// <returns>Amount of probability left to the transaction</returns>
        public int UpdateLineProbability(int lineNumber, string classificationName, int probability, ClassificationProbabilityType type)
        {
            // The matrix takes the probability type before the classification name, the reverse of
            // this method's parameter order. Keep that order in mind when editing this call and
            // the similar calls below.
            return _lineProbabilityMatrix.UpdateProbability(lineNumber, type, classificationName, probability);
        }

        public void SetLineProbability(int lineNumber, string classificationName, int probability, ClassificationProbabilityType type)
        {
            // This calls SetProbability rather than UpdateProbability and returns nothing, unlike
            // UpdateLineProbability.
            _lineProbabilityMatrix.SetProbability(lineNumber, type, classificationName, probability);
        }

        public void SetLineContent(int lineNumber, string content)
        {
            _lineProbabilityMatrix.SetLineContent(lineNumber, content);
        }

        public void RemoveLineProbability(int lineNumber, string classificationName, ClassificationProbabilityType type)
        {
            _lineProbabilityMatrix.RemoveProbability(lineNumber, type, classificationName);
        }

        /// <summary>
        /// The two-argument form totals a line's classification across probability types. The
        /// three-argument form restricts the total to one type.
        /// </summary>
        public int? GetLineClassificationProbability(int lineNumber, string classificationName)
        {
            return _lineProbabilityMatrix.GetTotalProbability(lineNumber, classificationName);
        }

        public int? GetLineClassificationProbability(int lineNumber, string classificationName, ClassificationProbabilityType type)
        {
            return _lineProbabilityMatrix.GetTotalProbability(lineNumber, classificationName, type);
        }

        public int? GetLineClassificationProbability(string classificationName)
        {
            return _lineProbabilityMatrix.GetTotalProbability(classificationName);
        }

        /// <summary>
        /// The misspelt name is kept to match the matrix member it forwards to.
        /// </summary>
        public IEnumerable<Token> GetContributtedTokens(int lineNumber)
        {
            return _lineProbabilityMatrix.GetContributtedTokens(lineNumber);
        }

        public void SetContributtedTokens(int lineNumber, LinkedList<Token> contributedToken)
        {
            _lineProbabilityMatrix.SetContributtedTokens(lineNumber, contributedToken);
        }

        public IEnumerable<Token> GetFoundToken(int lineNumber)
        {
            return _lineProbabilityMatrix.GetFoundToken(lineNumber);
        }

        /// <summary>
        /// This delegates to the matrix's SetFoundToken, not to the AddFoundToken used by the
        /// single-token method below.
        /// </summary>
        public void AddFoundTokens(int lineNumber, IEnumerable<Token> foundTokens)
        {
            _lineProbabilityMatrix.SetFoundToken(lineNumber, foundTokens);
        }

        /// <summary>
        /// The parameters are token then line number, the reverse of the other token methods here.
        /// </summary>
        public void AddFoundToken(Token tokenToAdd, int lineNumber)
        {
            _lineProbabilityMatrix.AddFoundToken(tokenToAdd, lineNumber);
        }

        public void RemoveFoundToken(int lineNumber, int tokenPosition)
        {
            _lineProbabilityMatrix.RemoveFoundToken(lineNumber, tokenPosition);
        }

        public IEnumerable<Token> GetAllFoundToken(int lineNumber)
        {
            return _lineProbabilityMatrix.GetAllFoundToken(lineNumber);
        }

        public void AddAtomicComponents(ClassifiedLineItem atomicComponent)
        {
            _atomicComponents.Add(atomicComponent);
        }

        public ReadOnlyCollection<ClassifiedLineItem> GetAtomicComponentList()
        {
            return new ReadOnlyCollection<ClassifiedLineItem>(_atomicComponents);
        }

        public LineClassificationNode[] GetLineProbabilityMatrix()
        {
            return _lineProbabilityMatrix.GetLineProbabilityMatrix();
        }

        public void SetClassificationForLine(uint lineNumber, string classificationDefinition)
        {
            _lineProbabilityMatrix.SetClassificationForLine(lineNumber, classificationDefinition);
        }

        public Dictionary<string, int> GetLineClassificationProbability(int lineNumber)
        {
            return _lineProbabilityMatrix.GetLineClassificationProbability(lineNumber);
        }

        public IEnumerable<uint> ApplyTokenPositionChanges(IEnumerable<TokenPositionChange> tokenPositionChanges)
        {
            // The matrix applies the changes first. The returned query is lazy, so it re-reads
            // tokenPositionChanges only when the caller enumerates it.
            _lineProbabilityMatrix.ApplyTokenPositionChanges(tokenPositionChanges);
            //return distinct target line
            return tokenPositionChanges.Where(change => change.ChangeType != TokenPositionChangeType.LineRemove)
                       .Select(change => change.TargetLineIndex.Value).Distinct();
        }

        public bool TryManipulateLines(string transformationKey, Manipulation manipulation, IEnumerable<uint> currentScopedLineIndexes, out IEnumerable<uint> newScopedLineIndexes)
        {
            return _lineProbabilityMatrix.TryManipulateLines(transformationKey, manipulation, currentScopedLineIndexes, out newScopedLineIndexes);
        }

        public void SplitLine(uint lineNumber, uint positionToSplit)
        {
            _lineProbabilityMatrix.SplitLine(lineNumber, positionToSplit);
        }

        public override string ToString()
        {
            return _lineProbabilityMatrix.ToString();
        }

        /// <summary>
        /// GetType is called on sender, so a null sender throws before anything is stored. The same
        /// event object is returned unchanged.
        /// </summary>
        public StandardizeEvent AddEvent(object sender, StandardizeEvent standardizeEvent)
        {
            _eventList.Add(new KeyValuePair<Type, StandardizeEvent>(sender.GetType(), standardizeEvent));
            return standardizeEvent;
        }

        /// <summary>
        /// First throws InvalidOperationException when no stored event has this ID. With duplicate
        /// IDs, only the earliest entry is removed.
        /// </summary>
        public StandardizeEvent RemoveEvent(Guid eventID)
        {
            var standardizeEvent = _eventList.First(item => item.Value.EventId.Equals(eventID));
            _eventList.Remove(standardizeEvent);
            return standardizeEvent.Value;
        }

        public ReadOnlyCollection<KeyValuePair<Type, StandardizeEvent>> GetEventList()
        {
            return _eventList.AsReadOnly();
        }

        /// <summary>
        /// lineNumber is used as a zero-based index into the array from GetLineProbabilityMatrix.
        /// The token goes into the list before the lookup and dictionary insert. If either of those
        /// throws (index out of range, or a name already present ignoring case), the list keeps the
        /// token without a dictionary entry.
        /// </summary>
        public void AddIsolatedTokens(int lineNumber, Token token)
        {
            _isolatedTokens.Add(token);
            LineClassificationNode[] nodes = GetLineProbabilityMatrix();
            LineClassificationNode node = nodes[lineNumber];
            _isolatedTokenLines.Add(token.Name, node);
        }

        /// <summary>
        /// Membership uses List.Contains, so it follows the token type's equality. Only the first
        /// equal token is removed, and then the dictionary entry under its name. When the token is
        /// absent, nothing changes and false is returned.
        /// </summary>
        public bool TryRemoveIsolatedToken(Token token)
        {
            bool isTokenRemoved = false;
            if (_isolatedTokens.Contains(token))
            {
                _isolatedTokens.Remove(token);
                _isolatedTokenLines.Remove(token.Name);
                isTokenRemoved = true;
            }
            return isTokenRemoved;
        }

        public void AddDerivedGazetteerLine(string gazetteerType, GazetteerLookup gazetteerLookup)
        {
            // The match against "Postcode" is exact and case-sensitive. Only a lookup holding
            // exactly one postcode takes this branch. Other types, and postcode lookups with zero
            // or several postcodes, fall through to the general path.
            if (gazetteerType.Equals("Postcode"))
            {
                if (gazetteerLookup.Postcodes.Count.Equals(1))
                {
                    var normalizeProperty = new NormalizationProperty { Value = gazetteerLookup.Postcodes[0] };
                    // Two nodes are added for the single postcode: one classified "Postcode" and
                    // one "Postcode.Postcode". Both carry the postcode as content and map to the
                    // same NormalizationProperty. The return skips the duplicate check below.
                    var lineClassificationNode1 = new LineClassificationNode
                                                      {
                                                          Classification = gazetteerType,
                                                          LineContent = normalizeProperty.Value
                                                      };
                    _derivedGazetteerLines.Add(lineClassificationNode1, normalizeProperty);

                    var lineClassificationNode2 = new LineClassificationNode
                                                      {
                                                          Classification =
                                                              gazetteerType + "." + gazetteerType,
                                                          LineContent = normalizeProperty.Value
                                                      };
                    _derivedGazetteerLines.Add(lineClassificationNode2, normalizeProperty);
                    return;
                }
            }
            //there is already a portion using
            if (_derivedGazetteerLines.Any(x => gazetteerType.Equals(x.Key.Classification, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            //create normalization
            NormalizationProperty normalize = NormalizeResolver.TryCreateNormalizeProperty(gazetteerLookup);

            // When NormalizeResolver yields null, nothing is recorded for this lookup.
            if (normalize == null)
            {
                return;
            }

            // Unlike the postcode branch, the node's content here is the lookup's Value, not the
            // normalized value.
            LineClassificationNode lineClassificationNode = new LineClassificationNode
                                                                {
                                                                    Classification = gazetteerType,
                                                                    LineContent = gazetteerLookup.Value
                                                                };

            _derivedGazetteerLines.Add(lineClassificationNode, normalize);
        }

        public void AddGazetteerBestFit(uint lineNumber, string gazetteerType, Token token)
        {
            // The matrix array is fetched on each call, and lineNumber indexes it directly from
            // zero. An out-of-range number throws IndexOutOfRangeException.
            GetLineProbabilityMatrix()[lineNumber].AddGazetteerBestFitToken(gazetteerType, token);
        }
    }
}
