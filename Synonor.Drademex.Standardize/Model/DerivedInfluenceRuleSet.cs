/*
 * Describes a derived influence rule. It names a token, an optional confidence threshold with a
 * comparison operator, an action classification, a relative line, and a probability impact with
 * its type. It can be built empty or copied from another rule.
 */
using System;
using Synonor.Drademex.Standardize.Localization;
using Synonor.Drademex.Standardize.Model.Validator;
using Synonor.Drademex.Standardize.Properties;

namespace Synonor.Drademex.Standardize.Model
{
    [Serializable]
    public class DerivedInfluenceRuleSet : ModelBase
    {
        private string _key;
        private string _tokenName;
        private int? _tokenConfidence;
        private OperatorType? _tokenConfidenceOperator;
        private string _actionClassification;
        private RelativeLine _relativeLine;
        private int _probabilityImpact;
        private ProbabilityImpactType _probabilityImpactType;

        /// <summary>
        /// Copies all eight values from the source into this instance; Key and ActionClassification
        /// are read through their properties, and the rest are read from the fields.
        /// </summary>
        public DerivedInfluenceRuleSet(DerivedInfluenceRuleSet derivedInfluenceRuleSet)
        {
            if (derivedInfluenceRuleSet == null)
            {
                throw new ArgumentNullException("derivedInfluenceRuleSet");
            }

            _key = derivedInfluenceRuleSet.Key;
            _tokenName = derivedInfluenceRuleSet._tokenName;
            _tokenConfidence = derivedInfluenceRuleSet._tokenConfidence;
            _tokenConfidenceOperator = derivedInfluenceRuleSet._tokenConfidenceOperator;
            _actionClassification = derivedInfluenceRuleSet.ActionClassification;
            _relativeLine = derivedInfluenceRuleSet.RelativeLine;
            _probabilityImpact = derivedInfluenceRuleSet.ProbabilityImpact;
            _probabilityImpactType = derivedInfluenceRuleSet.ProbabilityImpactType;
        }

        /// <summary>
        /// Leaves every field at its default, so ActionClassification reads null here until it is
        /// set, while its setter never stores null.
        /// </summary>
        public DerivedInfluenceRuleSet()
        {
        }

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        [Required]
        public string TokenName
        {
            get { return _tokenName; }
            set { _tokenName = value; }
        }

        [Range(0, 999)]
        public int? TokenConfidence
        {
            get { return _tokenConfidence; }
            set { _tokenConfidence = value; }
        }

        /// <summary>
        /// Nullable like TokenConfidence; the copy constructor copies the two together.
        /// </summary>
        public OperatorType? TokenConfidenceOperator
        {
            get { return _tokenConfidenceOperator; }
            set { _tokenConfidenceOperator = value; }
        }

        [Required]
        [DisplayNameLocalized(typeof(Resources), "ActionClassificationDisplayText")]
        
        public string ActionClassification
        {
            get { return _actionClassification; }
            set
            {
                // Null becomes string.Empty, so a rule built through the setter never holds a null
                // classification.
                if (string.IsNullOrEmpty(value))
                {
                    _actionClassification = string.Empty;
                    return;
                }
                _actionClassification = value;
            }
        }

        [Required]
        public RelativeLine RelativeLine
        {
            get { return _relativeLine; }
            set { _relativeLine = value; }
        }

        [Required]
        public int ProbabilityImpact
        {
            get { return _probabilityImpact; }
            set { _probabilityImpact = value; }
        }

        [Required]
        public ProbabilityImpactType ProbabilityImpactType
        {
            get { return _probabilityImpactType; }
            set { _probabilityImpactType = value; }
        }
    }
}
