using System;
using System.Collections.Generic;
using System.Globalization;
using Synonor.Drademex.Standardize.Normalization;

namespace Synonor.Drademex.Standardize.Standardization
{
    /// <summary>
    /// Represents a token that has been identified during tokenization
    /// </summary>
    internal class Token : ICloneable
    {
        private string _name;
        private string _patternValue;
        private string _content;
        private string _matchContent;
        private NormalizationProperty _normalizationProperty;
        private int _probability;
        private Event _event;
        private string _assignedAtomicComponent;
        private int _currentPosition;
        private int _characterPosition;
        private Model.TokenPosition _tokenPosition;
        private Model.TokenPosition _partialTokenPosition;
        private bool _isPartialToken;

        /// <summary>
        /// Initializes a new instance of the <see cref="Token"/> class.
        /// <para>Partial token position is assumed based on the given arguments.</para>
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="patternValue">Pattern value.</param>
        /// <param name="content">Content.</param>
        /// <param name="tokenPosition">Token position.</param>
        /// <param name="currentPosition">Current word position.</param>
        /// <param name="probability">Probability.</param>
        /// <param name="tokenEvent">Token event.</param>
        public Token(string name, string patternValue, string content, Model.TokenPosition tokenPosition, int currentPosition, int probability, Event tokenEvent)
            : this(name, patternValue, content, tokenPosition, (Model.TokenPosition.Start | Model.TokenPosition.End), currentPosition, 1, probability, tokenEvent)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Token"/> class with no probability and no event.
        /// </summary>
        public Token(string name, string patternValue, string content, Model.TokenPosition tokenPosition, int currentPosition)
            : this(name, patternValue, content, tokenPosition, currentPosition, 0, Event.None)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Token"/> class with no probability and no event.
        /// </summary>
        public Token(string name, string patternValue, string content, Model.TokenPosition tokenPosition, Model.TokenPosition partialTokenPosition, int currentPosition, int characterPosition)
            : this(name, patternValue, content, tokenPosition, partialTokenPosition, currentPosition, characterPosition, 0, Event.None)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Token"/> class.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="patternValue">Pattern value.</param>
        /// <param name="content">Content.</param>
        /// <param name="tokenPosition">Token position.</param>
        /// <param name="partialTokenPosition">Input character position.</param>
        /// <param name="currentPosition">Current word position.</param>
        /// <param name="characterPosition">Character position.</param>
        /// <param name="probability">Probability.</param>
        /// <param name="tokenEvent">Token event.</param>
        public Token(
            string name,
            string patternValue,
            string content,
            Model.TokenPosition tokenPosition,
            Model.TokenPosition partialTokenPosition,
            int currentPosition,
            int characterPosition,
            int probability,
            Event tokenEvent)
        {
            // Positions are 1-based. Zero or a negative value is rejected here and also by
            // SetWordPosition and SetCharacterPosition, so WordPosition and CharacterPosition are
            // always at least 1.
            if (characterPosition <= 0)
            {
                throw new ArgumentException("Must be > 0", "characterPosition");
            }

            if (currentPosition <= 0)
            {
                throw new ArgumentException("Must be > 0", "currentPosition");
            }

            _name = name;
            _patternValue = patternValue;
            _currentPosition = currentPosition;
            _content = content;
            _probability = probability;
            _event = tokenEvent;
            // MatchContent is computed once from the content given here; Content has no setter, so
            // the two cannot drift apart later.
            _matchContent = TokenizationHelper.CleanContent(content);
            _tokenPosition = tokenPosition;
            // Goes through the property setter rather than the field so that IsPartialToken is
            // derived from the same value; assigning the field directly would leave the flag false
            // for every token.
            PartialTokenPosition = partialTokenPosition;
            _characterPosition = characterPosition;

            _normalizationProperty = new NormalizationProperty();
            // The normalization value starts as the raw content, not the cleaned match content;
            // later steps can replace it without touching Content.
            _normalizationProperty.Value = content;
        }

        /// <summary>
        /// Gets or sets the name of the token.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Gets or sets the pattern value of the token.
        /// </summary>
        public string PatternValue
        {
            get { return _patternValue; }
            set { _patternValue = value; }
        }

        /// <summary>
        /// Gets or sets the actual value of the token.
        /// </summary>
        public string Content
        {
            get { return _content; }
        }

        /// <summary>
        /// Gets the match content - this is the clean version of Content.
        /// </summary>
        public string MatchContent
        {
            get { return _matchContent; }
        }

        /// <summary>
        /// Gets the end word position number of the token.
        /// </summary>
        public int WordEndPosition
        {
            // Inclusive end position. A token at word 3 whose content counts as two words ends at
            // word 4 (3 + 2 - 1).
            get { return this.WordPosition + this.Length - 1; }
        }

        /// <summary>
        /// Gets the word position number of the token.
        /// </summary>
        public int WordPosition
        {
            get { return _currentPosition; }
        }

        /// <summary>
        /// Gets or sets the likelihood that the token is correct.
        /// </summary>
        public int Probability
        {
            get { return _probability; }
            set { _probability = value; }
        }

        /// <summary>
        /// Gets the word length of the token.
        /// </summary>
        public int Length
        {
            // Length is recounted from the content on every call, so it is a word count and not a
            // character count.
            get { return WordCount(_content); }
        }

        /// <summary>
        /// Gets the normalization property associated with the Token
        /// </summary>
        public NormalizationProperty NormalizationProperty
        {
            get { return _normalizationProperty; }
        }

        /// <summary>
        /// Gets or sets the event.
        /// </summary>
        public Event Event
        {
            get { return _event; }
            set { _event = value; }
        }

        /// <summary>
        /// Gets or sets the token position.
        /// </summary>
        public Model.TokenPosition TokenPosition
        {
            get { return _tokenPosition; }
            set { _tokenPosition = value; }
        }

        /// <summary>
        /// Gets or sets the assigned atomic component.
        /// </summary>
        public string AssignedAtomicComponent
        {
            get { return _assignedAtomicComponent; }
            set { _assignedAtomicComponent = value; }
        }

        /// <summary>
        /// Gets or sets the partial input character position
        /// </summary>
        public Model.TokenPosition PartialTokenPosition
        {
            get 
            {
                return _partialTokenPosition;
            }

            set 
            {
                _partialTokenPosition = value;

                // HasFlag needs both Start and End to be set for this to pass. A value with only
                // one of them, or with neither, marks the token as partial.
                if (_partialTokenPosition.HasFlag(Model.TokenPosition.Start | Model.TokenPosition.End))
                {
                    _isPartialToken = false;
                }
                else 
                {
                    _isPartialToken = true;
                }
            }
        }

        /// <summary>
        /// If the token is contructed using part of the word WordPosition word,
        /// this flag will returrn true.
        /// </summary>
        public bool IsPartialToken
        {
            get { return _isPartialToken; }
        }

        /// <summary>
        /// Gets all token positions.
        /// </summary>
        public int CharacterPosition
        {
            get { return _characterPosition; }
        }

        /// <summary>
        /// Token character end position in the actual input
        /// </summary>
        public int CharacterEndPosition
        {
            // Inclusive end in characters. Content "MAIN" at character 5 ends at 8 (5 + 4 - 1). An
            // empty Content gives CharacterPosition - 1.
            get { return CharacterPosition + Content.Length - 1; }
        }

        /// <summary>
        /// Sets the word position of the token.
        /// </summary>
        public void SetWordPosition(int currentPosition, Model.TokenPosition inputPosition)
        {
            if (currentPosition < 1)
            {
                throw new System.InvalidOperationException("Invalid token position:" + currentPosition.ToString(CultureInfo.CurrentCulture));
            }

            _currentPosition = currentPosition;
            // The word position and the input position are always updated together, so a token's
            // position and its Start/End flags stay consistent.
            _tokenPosition = inputPosition;
        }

        /// <summary>
        /// Sets the character input position of the word
        /// </summary>
        /// <param name="currentPosition"></param>
        /// <param name="partialTokenPosition"></param>
        public void SetCharacterPosition(int currentPosition, Model.TokenPosition partialTokenPosition)
        {
            if (currentPosition < 1)
            {
                throw new System.InvalidOperationException("Invalid token position:" + currentPosition.ToString(CultureInfo.CurrentCulture));
            }

            _characterPosition = currentPosition;
            // Uses the property so IsPartialToken is recalculated for the new partial position.
            PartialTokenPosition = partialTokenPosition;
        }

        /// <summary>
        /// Checks if the Content of the token matches the value (case-insensitive comparison).
        /// </summary>
        /// <param name="value">Value to compare to Token.Content.</param>
        public bool MatchesContent(string value)
        {
            // Null or empty never matches, even when the content itself is empty. This also avoids
            // calling Equals with a null argument.
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            return _content.Equals(value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks if the match content of the token matches the value (case-insensitive comparison).
        /// </summary>
        /// <param name="value">Value to compare to Token.MatchContent.</param>
        public bool MatchesValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            return _matchContent.Equals(value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks if the content of the token matches the regular expression pattern (case-insensitive comparison).
        /// </summary>
        /// <param name="patternValue">Regex pattern to compare to the Token.Content</param>
        public bool MatchesRegex(string patternValue)
        {
            // Anchors the pattern at the start and end of the string, so the whole content must
            // match and a substring match is not enough.
            patternValue = TokenizationHelper.AddToRegexBeginAndEndOfString(patternValue);
            return RegexHelper.IsMatch(_content, patternValue);
        }

        public IEnumerable<string> AdditionalPropertyNames()
        {
            return NormalizationProperty.AdditionalProperties.Keys;
        }

        public void AddAdditionalProperty(string propertyName, string value)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException("Property name is null or empty.", "propertyName");
            }

            NormalizationProperty.AddAdditionalProperty(propertyName, value);
        }

        public string GetAdditionalProperty(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException("Property name is null or empty.", "propertyName");
            }

            return NormalizationProperty.GetAdditionalProperty(propertyName);
        }

        /// <summary>
        /// Method to display Token in readable format.
        /// </summary>
        /// <returns>Code description.</returns>
        public override string ToString()
        {
            return Name + " (" + PatternValue + "), Content: " + Content + ", WordPosition: " + WordPosition + ", Probability: " + Probability + ", InputPosition: " + TokenPosition + ", IsPartialToken: " + IsPartialToken + ", PartialTokenPosition: " + PartialTokenPosition + ", CharacterPosition: " + CharacterPosition;
        }

        #region ICloneable Members

        /// <summary>
        /// The constructor recomputes MatchContent and IsPartialToken and creates a fresh
        /// NormalizationProperty. Only the normalization fields copied below, plus the additional
        /// properties, carry over to the clone.
        /// </summary>
        public object Clone()
        {
            Token token = new Token(
                _name,
                _patternValue,
                _content,
                _tokenPosition,
                _partialTokenPosition,
                _currentPosition,
                _characterPosition,
                _probability,
                _event);

            // NormalizationProperty.Value is not copied here; the clone keeps the value set by its
            // constructor, which is the content.
            token.NormalizationProperty.LookupStandardSpelling = this.NormalizationProperty.LookupStandardSpelling;
            token.NormalizationProperty.StandardSpelling = this.NormalizationProperty.StandardSpelling;
            token.NormalizationProperty.StandardAbbreviation = this.NormalizationProperty.StandardAbbreviation;
            token.NormalizationProperty.PrimaryLanguage = this.NormalizationProperty.PrimaryLanguage;

            foreach (KeyValuePair<string, string> property in this.NormalizationProperty.AdditionalProperties)
            {
                // Goes through AddAdditionalProperty, which throws on a null or empty key, so the
                // source may not hold such a key.
                token.AddAdditionalProperty(property.Key, property.Value);
            }

            return token;
        }

        #endregion

        /// <summary>
        /// Counts how many space seperated words in a sequence of characters.
        /// </summary>
        /// <param name="content">Content to look.</param>
        /// <returns>Number of space seperated words.</returns>
        private static int WordCount(string content)
        {
            return TokenizationHelper.CountWords(content);
        }
    }
}
