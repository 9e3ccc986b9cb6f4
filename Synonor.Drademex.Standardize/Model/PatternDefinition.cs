using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Synonor.Drademex.Standardize.Localization;
using Synonor.Drademex.Standardize.Model.Validator;
using Synonor.Drademex.Standardize.Properties;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Entity class for Pattern Definition.
    /// </summary>
    [Serializable]
    public class PatternDefinition : ModelBase
    {
        /// <summary>
        /// Name string.
        /// </summary>
        private string _name;

        /// <summary>
        /// PatternType object.
        /// </summary>
        private PatternType _patternType;

        /// <summary>
        /// Bool value representing multiple mapping.
        /// </summary>
        private bool _multipleMapping;

        /// <summary>
        /// Pattern contributor list.
        /// </summary>
        private List<string> _patternContributors = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PatternDefinition"/> class.
        /// </summary>
        /// <param name="patternDefinition">The _pattern definition.</param>
        /// <exception cref="System.ArgumentNullException">The <paramref name="patternDefinition"/> is null.</exception>
        public PatternDefinition(PatternDefinition patternDefinition)
        {
            // The copy takes its own contributor list, so changes to either definition do not
            // reach the other.
            if (patternDefinition == null)
            {
                throw new ArgumentNullException("patternDefinition");
            }

            this._name = patternDefinition.Name;
            this._patternType = patternDefinition.PatternType;
            this._multipleMapping = patternDefinition.MultipleMapping;

            foreach (var contributor in patternDefinition.PatternContributors)
            {
                _patternContributors.Add(contributor);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PatternDefinition"/> class.
        /// </summary>
        public PatternDefinition()
        {
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [Required]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether single _pattern mapping or multiple _pattern mapping.
        /// </summary>
        /// <value><c>true</c> if [multiple mapping]; otherwise, <c>false</c>.</value>
        [Required]
        public PatternType PatternType
        {
            get
            {
                return _patternType;
            }
            set
            {
                _patternType = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [multiple mapping].
        /// </summary> <value> <c>true</c> if [multiple mapping]; otherwise, <c>false</c>.</value>
        public bool MultipleMapping
        {
            get
            {
                return _multipleMapping;
            }
            set
            {
                _multipleMapping = value;
            }
        }

        /// <summary>
        /// Gets the read only pattern contributor list.
        /// </summary>
        /// <value>The pattern contributors.</value>
        public ReadOnlyCollection<string> PatternContributors
        {
            get
            {
                return _patternContributors.AsReadOnly();
            }
        }

        /// <summary>
        /// Adds the token list against the pattern name.
        /// </summary>
        /// <param name="patternContributor">The pattern Contributor.</param>
        public void AddPatternContributor(string patternContributor)
        {
            // Duplicates and null are accepted as they are.
            _patternContributors.Add(patternContributor);
        }

        /// <summary>
        /// Deletes the token mappings from the list.
        /// </summary>
        /// <param name="patternContributor">The pattern contributor.</param>
        public void RemovePatternContributor(string patternContributor)
        {
            // Only the first matching entry is removed; an absent value is ignored.
            _patternContributors.Remove(patternContributor);
        }
    }
}
