using Synonor.Drademex.Standardize.Localization;
using Synonor.Drademex.Standardize.Model.Validator;
using Synonor.Drademex.Standardize.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Represents a user knowledge.
    /// </summary>
    [Serializable]
    public class UserKnowledge : ModelBase
    {
        /// <summary>
        /// Keyed by each definition's Key, so two definitions sharing a key cannot be added.
        /// </summary>
        private IDictionary<string, UserKnowledgeDefinition> _userKnowledgeDefinitions;

        /// <summary>
        /// Initializes a new instance of User Knowledge.
        /// </summary>
        public UserKnowledge()
        {
            _userKnowledgeDefinitions = new Dictionary<string, UserKnowledgeDefinition>();
        }

        /// <summary>
        /// Gets user knowledge definitions.
        /// </summary>
        public ReadOnlyDictionary<string, UserKnowledgeDefinition> UserKnowledgeDefinitions
        {
            get
            {
                return new ReadOnlyDictionary<string, UserKnowledgeDefinition>(_userKnowledgeDefinitions);
            }
        }

        /// <summary>
        /// Removes user knowledge definition.
        /// </summary>
        /// <param name="id">Specifies the User Knowledge Id.</param>
        public void RemoveUserKnowledgeDefinition(string id)
        {
            // Removing an id that is not present does nothing.
            _userKnowledgeDefinitions.Remove(id);
        }

        /// <summary>
        /// Adds User Knowledge Definition.
        /// </summary>
        /// <param name="userKnowledgeDefinition">Specifies the user knowledge definition to be added.</param>
        public void AddUserKnowledgeDefinition(UserKnowledgeDefinition userKnowledgeDefinition)
        {
            if (userKnowledgeDefinition == null)
            {
                throw new ArgumentNullException("userKnowledgeDefinition");
            }

            // Dictionary.Add throws ArgumentException for a duplicate key and
            // ArgumentNullException when Key is null.
            _userKnowledgeDefinitions.Add(userKnowledgeDefinition.Key, userKnowledgeDefinition);
        }
    }

    /// <summary>
    /// Represents a user knowledge definition.
    /// </summary>
    [Serializable]
    public class UserKnowledgeDefinition : ModelBase
    {
        private string _key;
        private string _classification;
        private string _influenceTarget;
        private InfluenceLevel _influenceLevel;
        private TargetLine _targetLine;
        private int _confidence;

        /// <summary>
        /// Gets or sets the User Knowledge Key.
        /// </summary>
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
        /// Gets or sets the User Knowledge Classification.
        /// </summary>
        [Required]
        public string Classification
        {
            get
            {
                return _classification;
            }
            set
            {
                _classification = value;
            }
        }

        /// <summary>
        /// Gets or sets the User Knowledge Influence Target.
        /// </summary>
        [Required, DisplayNameLocalized(typeof(Resources), "UserKnowledgeInfluenceTarget")]
        public string InfluenceTarget
        {
            get
            {
                return _influenceTarget;
            }
            set
            {
                _influenceTarget = value;
            }
        }

        /// <summary>
        /// Gets or sets the User Knowledge Influence Level.
        /// </summary>
        [DisplayNameLocalized(typeof(Resources), "UserKnowledgeInfluenceLevel")]
        public InfluenceLevel InfluenceLevel
        {
            get
            {
                return _influenceLevel;
            }
            set
            {
                _influenceLevel = value;
            }
        }

        /// <summary>
        /// Gets or sets the User Knowledge Target Line.
        /// </summary>
        [DisplayNameLocalized(typeof(Resources), "UserKnowledgeTargetLine")]
        public TargetLine TargetLine
        {
            get
            {
                return _targetLine;
            }
            set
            {
                _targetLine = value;
            }
        }

        /// <summary>
        /// Gets or sets the User Knowledge Confidence.
        /// </summary>
        [Required]
        [Range(-999, 999, false)]
        [DisplayNameLocalized(typeof(Resources), "UserKnowledgeProbabilityImpact")]
        public int Confidence
        {
            get
            {
                return _confidence;
            }
            set
            {
                _confidence = value;
            }
        }
    }


}
