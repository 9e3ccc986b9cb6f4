namespace Synonor.Drademex.Standardize.Standardization
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Construct and generate regular expression from a line token.
    /// </summary>
    internal class RegexGroupProcessor
    {
        /// <summary>
        /// New line string.
        /// </summary>
        private const string Newline = ",";

        /// <summary>
        /// The input tokens.
        /// </summary>
        private IDictionary<int, Token> _inputTokens = new Dictionary<int, Token>();

        /// <summary>
        /// The token line index map.
        /// </summary>
        private IDictionary<Token, uint> _tokenLineIndexMap = new Dictionary<Token, uint>();

        /// <summary>
        /// The token line number map. Gazetteer needs line number to refer back.
        /// </summary>
        private IDictionary<Token, uint> _tokenLineNumberMap = new Dictionary<Token, uint>();

        /// <summary>
        /// The in scope lines.
        /// </summary>
        private IDictionary<LineClassificationNode, IEnumerable<Token>> _inScopeLines;

        /// <summary>
        /// Create a new object based on classification node and tokens.
        /// </summary>
        /// <param name="lineNode">The line node.</param>
        /// <param name="lineTokens">The tokens.</param>
        public RegexGroupProcessor(LineClassificationNode lineNode, IEnumerable<Token> lineTokens) : this(new Dictionary<LineClassificationNode, IEnumerable<Token>>() { { lineNode, lineTokens } })
        {
        }

        /// <summary>
        /// Create a new object based in the in scope lines.
        /// </summary>
        /// <param name="inScopeLines">The in scpoe lines.</param>
        public RegexGroupProcessor(IDictionary<LineClassificationNode, IEnumerable<Token>> inScopeLines)
        {
            // The dictionary is copied, so later changes to the caller's dictionary do not affect
            // the pattern or the token maps.
            this._inScopeLines = new Dictionary<LineClassificationNode, IEnumerable<Token>>(inScopeLines);
            // The pattern is built once here, and building it also fills the token index, line
            // number and line index maps that the getters read later.
            this._matchPattern = ConstructMatchPattern();
        }

        /// <summary>
        /// The match pattern.
        /// </summary>
        private string _matchPattern;
        
        /// <summary>
        /// Gets the constructed regex match pattern.
        /// </summary>
        /// <value>The match pattern.</value>
        public string MatchPattern
        {
            get
            {
                return _matchPattern;
            }
        }
        
        /// <summary>
        /// Gets the token.
        /// </summary>
        /// <param name="tokenPatternValue">The token pattern value.</param>
        /// <param name="tokenIndex">Index of the token.</param>
        /// <returns>The token.</returns>
        /// <exception cref="System.InvalidOperationException">Token not found.</exception>
        public Token GetToken(string tokenPatternValue, int tokenIndex)
        {
            // tokenIndex is a position in the combined pattern, where each line separator also
            // takes one index; the pattern value must match as well, or the lookup throws.
            var matchingToken = this._inputTokens.Where(i => i.Key == tokenIndex && i.Value.PatternValue == tokenPatternValue).Select(i => i.Value).FirstOrDefault();

            if (matchingToken == null)
            {
                var message = string.Format(
                    CultureInfo.InvariantCulture,
                    "Token not found. Actual Pattern:{0}, Token Pattern:{1}, Token Index:{2}.",
                    this.MatchPattern,
                    tokenPatternValue.ToString(CultureInfo.InvariantCulture),
                    tokenIndex.ToString(CultureInfo.InvariantCulture));
                throw new InvalidOperationException(message);
            }

            return matchingToken;
        }

        /// <summary>
        /// Gets the token line index.
        /// </summary>
        /// <param name="tokenPatternValue">The token pattern value.</param>
        /// <param name="tokenIndex">Index of the token.</param>
        /// <returns>The token index.</returns>
        /// <exception cref="System.InvalidOperationException">Token is not found in regular expression group. Token should be passed as constructor.</exception>
        public uint GetTokenLineIndex(string tokenPatternValue, int tokenIndex)
        {
            var token = this.GetToken(tokenPatternValue, tokenIndex);

            if (this._tokenLineIndexMap.ContainsKey(token))
            {
                return this._tokenLineIndexMap[token];
            }

            throw new InvalidOperationException("Token is not found in regular expression group. Token should be passed as constructor.");            
        }

        /// <summary>
        /// Gets the token line number.
        /// </summary>
        /// <param name="tokenPatternValue">The token pattern value.</param>
        /// <param name="tokenIndex">Index of the token.</param>
        /// <returns>The token line number.</returns>
        /// <exception cref="System.InvalidOperationException">Token is not found in regular expression group. Token should be passed as constructor.</exception>
        public uint GetTokenLineNumber(string tokenPatternValue, int tokenIndex)
        {
            var token = this.GetToken(tokenPatternValue, tokenIndex);

            if (this._tokenLineNumberMap.ContainsKey(token))
            {
                return this._tokenLineNumberMap[token];
            }

            throw new InvalidOperationException("Token is not found in regular expression group. Token should be passed as constructor.");
        }
        
        /// <summary>
        /// Constructs the match pattern.
        /// </summary>
        /// <returns>The match pattern.</returns>
        private string ConstructMatchPattern()
        {
            var resultPattern = string.Empty;
            var counter = 0;
            uint lineIndex = 0;
            // Lines are taken in line-number order, so the pattern and the indexes follow the
            // input order no matter how the dictionary was built.
            foreach (var line in this._inScopeLines.OrderBy(e => e.Key.LineNumber))
            {
                var path = TokenizationHelper.ModifiedLongestPath(line.Value, line.Key.LineContent);
                foreach (var item in path)
                {
                    resultPattern += item.PatternValue;

                    this._inputTokens.Add(counter, item);
                    counter++;

                    // Add throws on a duplicate key, so the same Token instance must not appear
                    // twice across in-scope lines.
                    this._tokenLineNumberMap.Add(item, line.Key.LineNumber);
                    this._tokenLineIndexMap.Add(item, lineIndex);
                }

                resultPattern += Newline;
                // The separator uses up an index with no token behind it; for example, with two
                // tokens per line, the second line's tokens are at 3 and 4.
                counter++;
                // lineIndex is the position among the in-scope lines, starting at 0, while
                // LineNumber is the line's own number.
                lineIndex++;
            }

            // With no lines at all, no separator was added, so there is nothing to trim.
            if (string.IsNullOrEmpty(resultPattern))
            {
                return resultPattern;
            }

            // Drops the trailing separator, for example "AB,CD," becomes "AB,CD". A line with an
            // empty path still adds its separator.
            return resultPattern.Substring(0, resultPattern.Length - 1);
        }
    }
}
