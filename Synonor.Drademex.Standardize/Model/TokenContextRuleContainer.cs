using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Token Context Rule Container entity class.
    /// </summary>
    [Serializable]
    public class TokenContextRuleContainer : ConfigurationModelBase
    {
        private IDictionary<string, TokenContextRuleSet> _tokenContextRuleSets;
        private IDictionary<string, DerivedInfluenceRuleSet> _derivedInfluenceRuleSets;

        /// <summary>
        /// Initializes a new instance of the <see cref="TokenContextRuleContainer"/> class.
        /// </summary>
        public TokenContextRuleContainer()
        {
            // The parameterless constructor starts with empty, owned dictionaries.
            _derivedInfluenceRuleSets = new Dictionary<string, DerivedInfluenceRuleSet>();
            _tokenContextRuleSets = new Dictionary<string, TokenContextRuleSet>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TokenContextRuleContainer"/> class.
        /// </summary>
        /// <param name="tokenContextRuleSets">The token context rule sets.</param>
        /// <param name="derivedInfluenceRuleSets">The derived influence rule sets.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="tokenContextRuleSets"/> or <paramref name="derivedInfluenceRuleSets"/> is null.</exception>
        public TokenContextRuleContainer(IDictionary<string, TokenContextRuleSet> tokenContextRuleSets, IDictionary<string, DerivedInfluenceRuleSet> derivedInfluenceRuleSets)
        {
            if (tokenContextRuleSets == null)
            {
                throw new ArgumentNullException("tokenContextRuleSets");
            }

            if (derivedInfluenceRuleSets == null)
            {
                throw new ArgumentNullException("derivedInfluenceRuleSets");
            }

            // The passed dictionaries are kept as they are, so the caller can still change this
            // container through them.
            this._tokenContextRuleSets = tokenContextRuleSets;
            this._derivedInfluenceRuleSets = derivedInfluenceRuleSets;
        }

        /// <summary>
        /// Gets the token context rule sets.
        /// </summary>
        /// <value>The token context rule sets.</value>
        public ReadOnlyDictionary<string, TokenContextRuleSet> TokenContextRuleSets
        {
            get
            {
                return new ReadOnlyDictionary<string, TokenContextRuleSet>(this._tokenContextRuleSets);
            }
        }

        /// <summary>
        /// Gets the derived influence rule sets.
        /// </summary>
        /// <value>The derived influence rule sets.</value>
        public ReadOnlyDictionary<string, DerivedInfluenceRuleSet> DerivedInfluenceRuleSets
        {
            get
            {
                return new ReadOnlyDictionary<string, DerivedInfluenceRuleSet>(this._derivedInfluenceRuleSets);
            }
        }

        /// <summary>
        /// Adds the token context rule set.
        /// </summary>
        /// <param name="tokenContextRuleSet">The token context rule set.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="tokenContextRuleSet"/> is null.</exception>
        public void AddTokenContextRuleSet(TokenContextRuleSet tokenContextRuleSet)
        {
            if (tokenContextRuleSet == null)
            {
                throw new ArgumentNullException("tokenContextRuleSet");
            }

            // Any Key already on the rule set is replaced with a new GUID, so a re-added set
            // becomes a second entry.
            tokenContextRuleSet.Key = Guid.NewGuid().ToString();
            this._tokenContextRuleSets.Add(tokenContextRuleSet.Key, tokenContextRuleSet);
        }

        /// <summary>
        /// Updates the token context rule set.
        /// </summary>
        /// <param name="tokenContextRuleSet">The token context rule set.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="tokenContextRuleSet"/> is null.</exception>
        public void UpdateTokenContextRuleSet(TokenContextRuleSet tokenContextRuleSet)
        {
            if (tokenContextRuleSet == null)
            {
                throw new ArgumentNullException("tokenContextRuleSet");
            }

            // Update writes by Key; an unknown or regenerated key adds an entry instead of
            // failing, and a null Key throws.
            this._tokenContextRuleSets[tokenContextRuleSet.Key] = tokenContextRuleSet;
        }

        /// <summary>
        /// Removes the token context rule set.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        /// <exception cref="ArgumentException">The <paramref name="guid"/> is null or empty.</exception>
        public void RemoveTokenContextRuleSet(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                throw new ArgumentException("GUID is null or empty.", "guid");
            }

            // Removing an unknown GUID does nothing.
            this._tokenContextRuleSets.Remove(guid);
        }

        /// <summary>
        /// Adds the derived influence rule set.
        /// </summary>
        /// <param name="derivedInfluenceRuleSet">The derived influence rule set.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="derivedInfluenceRuleSet"/> is null.</exception>
        public void AddDerivedInfluenceRuleSet(DerivedInfluenceRuleSet derivedInfluenceRuleSet)
        {
            if (derivedInfluenceRuleSet == null)
            {
                throw new ArgumentNullException("derivedInfluenceRuleSet");
            }

            // A new GUID is assigned on every add, the same as for token context rule sets.
            derivedInfluenceRuleSet.Key = Guid.NewGuid().ToString();
            this._derivedInfluenceRuleSets.Add(derivedInfluenceRuleSet.Key, derivedInfluenceRuleSet);
        }

        /// <summary>
        /// Updates the derived influence rule set.
        /// </summary>
        /// <param name="derivedInfluenceRuleSet">The derived influence rule set.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="derivedInfluenceRuleSet"/> is null.</exception>
        public void UpdateDerivedInfluenceRuleSet(DerivedInfluenceRuleSet derivedInfluenceRuleSet)
        {
            if (derivedInfluenceRuleSet == null)
            {
                throw new ArgumentNullException("derivedInfluenceRuleSet");
            }

            // As with token context rules, an unknown key makes this an insert.
            this._derivedInfluenceRuleSets[derivedInfluenceRuleSet.Key] = derivedInfluenceRuleSet;
        }

        /// <summary>
        /// Removes the derived influence rule set.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        /// <exception cref="ArgumentException">The <paramref name="guid"/> is null or empty.</exception>
        public void RemoveDerivedInfluenceRuleSet(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                throw new ArgumentException("GUID is null or empty.", "guid");
            }

            // Removing an unknown GUID does nothing.
            this._derivedInfluenceRuleSets.Remove(guid);
        }

        /// <summary>
        /// Clears the token context rule set.
        /// </summary>
        internal void ClearTokenContextRuleSet()
        {
            this._tokenContextRuleSets.Clear();
        }

        /// <summary>
        /// Clears the derived influence rule set.
        /// </summary>
        internal void ClearDerivedInfluenceRuleSet()
        {
            this._derivedInfluenceRuleSets.Clear();
        }

    }
}
