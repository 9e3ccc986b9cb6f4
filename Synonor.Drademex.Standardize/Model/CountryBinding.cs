/*
 * Keeps a forest of CountryBindingNode trees, with the root nodes stored in a dictionary keyed by
 * each node's Key. Countries and Languages look only at the roots and keep those whose key
 * ConfigurationKey resolves to CountryConfiguration or LanguageConfiguration. AllCountries walks
 * every tree. Find searches depth-first with an ordinal key match. Only the roots are added or
 * removed here; children are managed through each node.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Synonor.Drademex.Standardize.Model
{
    [Serializable]
    public class CountryBinding
    {
        /// <summary>
        /// Holds only top-level nodes, keyed by the Key each node had when it was added; children
        /// live in each node's BindingNodes.
        /// </summary>
        private IDictionary<string, CountryBindingNode> _countryBindingNodes;

        public CountryBinding()
        {
            _countryBindingNodes = new Dictionary<string, CountryBindingNode>();
        }

        public ReadOnlyCollection<CountryBindingNode> CountryBindingNodes
        {
            // Copies the values into a new list, so a collection already returned does not change
            // when nodes are later added or removed.
            get { return _countryBindingNodes.Values.ToList().AsReadOnly(); }
        }

        public IList<CountryBindingNode> Countries
        {
            get
            {
                IList<CountryBindingNode> list = new List<CountryBindingNode>();

                foreach (var node in _countryBindingNodes.Values)
                {
                    Type type;
                    // Nodes whose key cannot be resolved to a type are skipped silently.
                    if (ConfigurationKey.TryResolveKeyType(key: node.Key, type: out type))
                    {
                        if (type == typeof (CountryConfiguration))
                        {
                            list.Add(item: node);
                        }
                    }
                }
                // Returned as an array, so the IList has a fixed size and its Add or Remove throw
                // NotSupportedException.
                return list.ToArray();
            }
        }

        /// <summary>
        /// Unlike Countries, this searches every level. For a root language node with two country
        /// children, both children are returned, and the root too if it resolved to a country.
        /// </summary>
        public IList<CountryBindingNode> AllCountries
        {
            get
            {
                List<CountryBindingNode> list = new List<CountryBindingNode>();
                foreach (var node in _countryBindingNodes.Values)
                {
                    list.AddRange(GetChildrenCountries(node));
                }
                return list.ToArray();
            }
        }

        public IList<CountryBindingNode> Languages
        {
            get
            {
                IList<CountryBindingNode> list = new List<CountryBindingNode>();

                foreach (var node in _countryBindingNodes.Values)
                {
                    Type type;
                    if (ConfigurationKey.TryResolveKeyType(key: node.Key, type: out type))
                    {
                        if (type == typeof (LanguageConfiguration))
                        {
                            list.Add(item: node);
                        }
                    }
                }
                return list.ToArray();
            }
        }

        public void AddCountryBindingNode(CountryBindingNode countryBindingNode)
        {
            if (countryBindingNode == null)
            {
                throw new ArgumentNullException("countryBindingNode");
            }

            // Dictionary.Add throws ArgumentException if a top-level node with the same Key is
            // already present; keys of child nodes are not checked.
            _countryBindingNodes.Add(countryBindingNode.Key, countryBindingNode);
        }

        public void RemoveCountryBindingNode(CountryBindingNode countryBindingNode)
        {
            if (countryBindingNode == null)
            {
                throw new ArgumentNullException("countryBindingNode");
            }

            // Removes by Key alone, so a different instance with the same key is removed too; a
            // key that is not present is ignored.
            _countryBindingNodes.Remove(countryBindingNode.Key);
        }

        /// <summary>
        /// Tries each top-level tree in turn and returns the first match found, or null when no
        /// tree contains the key.
        /// </summary>
        public CountryBindingNode Find(string configurationKey)
        {
            foreach (var keyValuePair in _countryBindingNodes)
            {
                CountryBindingNode countryBindingNode = Find(configurationKey, keyValuePair.Value);
                if (countryBindingNode != null)
                {
                    return countryBindingNode;
                }
            }
            return null;
        }

        private static CountryBindingNode Find(string configurationKey, CountryBindingNode bindingNode)
        {
            // The node is checked before its children, so an ancestor wins over a descendant with
            // the same key; the comparison is ordinal, so it is case-sensitive.
            if (bindingNode.Key.Equals(configurationKey, StringComparison.Ordinal))
            {
                return bindingNode;
            }
 
            foreach (var node in bindingNode.BindingNodes)
            {
                CountryBindingNode countryBindingNode = Find(configurationKey, node);
                if (countryBindingNode != null)
                {
                    return countryBindingNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns countries in pre-order: the node itself, if its key resolves to
        /// CountryConfiguration, comes before any matches in its subtree.
        /// </summary>
        private static IList<CountryBindingNode> GetChildrenCountries(CountryBindingNode countryBindingNode)
        {
            var list = new List<CountryBindingNode>();

            Type type;
            if (ConfigurationKey.TryResolveKeyType(key: countryBindingNode.Key, type: out type))
            {
                if (type == typeof (CountryConfiguration))
                {
                    list.Add(countryBindingNode);
                }
            }

            foreach (var node in countryBindingNode.BindingNodes)
            {
                list.AddRange(GetChildrenCountries(countryBindingNode: node));
            }
            return list;
        }
    }
}
