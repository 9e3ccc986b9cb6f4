using System;
using Synonor.Drademex.Standardize.Localization;
using Synonor.Drademex.Standardize.Model.Validator;
using Synonor.Drademex.Standardize.Properties;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Token context rule set. This entity class is responsible to store the context rule for tokens.
    /// </summary>
    [Serializable]
    public class TokenContextRuleSet : ModelBase
    {
        /// <summary>
        /// To be used for unique identification.
        /// </summary>
        private string _key;

        /// <summary>
        /// Name of the token
        /// </summary>
        private string _tokenName;

        /// <summary>
        /// Position of the token
        /// </summary>
        private TokenPosition? _tokenPosition;

        /// <summary>
        /// Confidence of the token
        /// </summary>
        private uint? _tokenConfidence;

        /// <summary>
        /// Confidence operator of the token. The operators allowed are equals and greater than.
        /// </summary>
        private OperatorType? _tokenConfidenceOperator;

        /// <summary>
        /// The number of tokens in line.
        /// </summary>
        private uint? _tokenLine;

        /// <summary>
        ///Token line operator, allowed values are equal and greater than.
        /// </summary>
        private OperatorType? _tokenLineOperator;

        /// <summary>
        /// Action classification of the token
        /// </summary>
        private string _actionClassification;

        /// <summary>
        /// Probability impact of the token.
        /// </summary>
        private int _probabilityImpact;

        /// <summary>
        /// Weather is increasing or decreasing the probability
        /// </summary>
        private ProbabilityImpactType _probabilityImpactState;

        /// <summary>
        /// Initializes a new instance of the <see cref="TokenContextRuleSet"/> class.
        /// </summary>
        /// <param name="tokenContextRuleSet">The token context rule set.</param>
        /// <exception cref="System.ArgumentNullException">The <paramref name="tokenContextRuleSet"/> is null.</exception>
        public TokenContextRuleSet(TokenContextRuleSet tokenContextRuleSet)
        {
            if (tokenContextRuleSet == null)
            {
                throw new ArgumentNullException("tokenContextRuleSet");
            }

            // The copy keeps the Key, so an update with it replaces the original entry in the
            // container.
            _key = tokenContextRuleSet.Key;
            _tokenName = tokenContextRuleSet.TokenName;
            _tokenPosition = tokenContextRuleSet.TokenPosition;
            _tokenConfidence = tokenContextRuleSet.TokenConfidence;
            _tokenConfidenceOperator = tokenContextRuleSet.TokenConfidenceOperator;
            _tokenLine = tokenContextRuleSet.TokenLine;
            _tokenLineOperator = tokenContextRuleSet.TokenLineOperator;
            _actionClassification = tokenContextRuleSet.ActionClassification;
            _probabilityImpact = tokenContextRuleSet.ProbabilityImpact;
            // All fields are value types or strings, so the copy has nothing shared with the
            // source.
            _probabilityImpactState = tokenContextRuleSet._probabilityImpactState;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TokenContextRuleSet"/> class.
        /// </summary>
        public TokenContextRuleSet()
        {
        }

        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>The key.</value>
        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of token.
        /// </summary>
        /// <value>The name of the token.</value>
        [Required]
        public string TokenName
        {
            get
            {
                return _tokenName;
            }
            set
            {
                _tokenName = value;
            }
        }

        /// <summary>
        /// Gets or sets the token position.
        /// </summary>
        /// <value>The token position.</value>
        public TokenPosition? TokenPosition
        {
            get
            {
                return _tokenPosition;
            }
            set
            {
                _tokenPosition = value;
            }
        }

        /// <summary>
        /// Gets or sets the token confidence.
        /// </summary>
        /// <value>The token confidence.</value>
        [Range(0, 999)]
        [DisplayNameLocalized(typeof(Resources), "TokenConfidenceDisplayText")]
        [CLSCompliant(false)]
        public uint? TokenConfidence
        {
            get
            {
                return _tokenConfidence;
            }
            // The allowed range 0 to 999 is declared by attribute and is not enforced in this
            // setter.
            set
            {
                _tokenConfidence = value;
            }
        }

        /// <summary>
        /// Gets or sets the token confidence operator.
        /// </summary>
        /// <value>The token confidence operator.</value>
        public OperatorType? TokenConfidenceOperator
        {
            get
            {
                return _tokenConfidenceOperator;
            }
            set
            {
                _tokenConfidenceOperator = value;
            }
        }

        /// <summary>
        /// Gets or sets the token line.
        /// </summary>
        /// <value>The token line.</value>
        [Range(0, 999)]
        [DisplayNameLocalized(typeof(Resources), "TokensInLineDisplayText")]
        [CLSCompliant(false)]
        public uint? TokenLine
        {
            get
            {
                return _tokenLine;
            }
            set
            {
                _tokenLine = value;
            }
        }

        /// <summary>
        /// Gets or sets the token line operator.
        /// </summary>
        /// <value>The token line operator.</value>
        public OperatorType? TokenLineOperator
        {
            get
            {
                return _tokenLineOperator;
            }
            set
            {
                _tokenLineOperator = value;
            }
        }

        /// <summary>
        /// Gets or sets the action classification.
        /// </summary>
        /// <value>The action classification.</value>
        [Required]
        [DisplayNameLocalized(typeof(Resources), "ActionClassificationDisplayText")]
        public string ActionClassification
        {
            get
            {
                return _actionClassification;
            }
            set
            {
                // Null is stored as empty, so the getter never returns null after a set; a
                // never-set instance still returns null.
                if (string.IsNullOrEmpty(value))
                {
                    _actionClassification = string.Empty;
                }
                else
                {
                    _actionClassification = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the probability impact.
        /// </summary>
        /// <value>The probability impact.</value>
        [Required]
        public int ProbabilityImpact
        {
            get
            {
                return _probabilityImpact;
            }
            set
            {
                // Whether the amount raises or lowers confidence is set separately by
                // ProbabilityImpactType.
                _probabilityImpact = value;
            }
        }

        /// <summary>
        /// Gets or sets the probability impact type.
        /// </summary>
        /// <value>The probability impact type.</value>
        [Required]
        public ProbabilityImpactType ProbabilityImpactType
        {
            get
            {
                return _probabilityImpactState;
            }
            set
            {
                _probabilityImpactState = value;
            }
        }
    }
}
