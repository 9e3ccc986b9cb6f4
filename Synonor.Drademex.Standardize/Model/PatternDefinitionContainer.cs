using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Entity class for Pattern Definition container.
    /// </summary>
    [Serializable]
    public class PatternDefinitionContainer : ConfigurationModelBase
    {
        /// <summary>
        /// Definitions are keyed by Name, so two definitions cannot share a name.
        /// </summary>
        private IDictionary<string, PatternDefinition> _patternDefinitions;

        /// <summary>
        /// Initializes a new instance of the <see cref="PatternDefinitionContainer"/> class.
        /// </summary>
        public PatternDefinitionContainer()
        {
            _patternDefinitions = new Dictionary<string, PatternDefinition>();
        }

        /// <summary>
        /// Gets the pattern definitions.
        /// </summary>
        /// <value>The pattern definitions.</value>
        public ReadOnlyDictionary<string, PatternDefinition> PatternDefinitions
        {
            get
            {
                // Each read gives a new read-only view over the live dictionary, not a snapshot.
                return new ReadOnlyDictionary<string, PatternDefinition>(this._patternDefinitions);
            }
        }

        /// <summary>
        /// Adds the pattern definition.
        /// </summary>
        /// <param name="patternDefinition">The pattern definition.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="patternDefinition"/> is null.</exception>
        public void AddPatternDefinition(PatternDefinition patternDefinition)
        {
            if (patternDefinition == null)
            {
                throw new ArgumentNullException("patternDefinition");
            }

            // Adding a name that already exists throws; a null Name throws from the dictionary as
            // well.
            this._patternDefinitions.Add(patternDefinition.Name, patternDefinition);
        }

        /// <summary>
        /// Updates the pattern definition.
        /// </summary>
        /// <param name="patternDefinition">The pattern definition.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="patternDefinition"/> is null.</exception>
        public void UpdatePatternDefinition(PatternDefinition patternDefinition)
        {
            if (patternDefinition == null)
            {
                throw new ArgumentNullException("patternDefinition");
            }

            // Update also inserts when the name is new; renaming a definition leaves the entry
            // under the old name.
            this._patternDefinitions[patternDefinition.Name] = patternDefinition;
        }

        /// <summary>
        /// Clears the pattern definition dictoanry.
        /// </summary>
        internal void ClearPatternDefinition()
        {
            this._patternDefinitions.Clear();
        }
    }
}
