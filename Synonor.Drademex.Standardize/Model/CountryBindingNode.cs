/*
 * Models one node in a tree of configuration keys, with a parent link and an ordered list of
 * children. AddCountryBindingNode and RemoveCountryBindingNode keep the child list and the child's
 * Parent in step, while BindingNodes exposes the live list without that bookkeeping. Root and
 * GetPath follow Parent links upward. Descendents and FindDescendents walk children downward.
 * Countries and Languages filter the direct children by the type their key resolves to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Synonor.Drademex.Standardize.Model.Validator;

namespace Synonor.Drademex.Standardize.Model
{
    [Serializable]
    public class CountryBindingNode
    {
        private string _key;
        private CountryBindingNode _parent;
        private IList<CountryBindingNode> _children;

        public CountryBindingNode(string key, CountryBindingNode parent)
        {
            _key = key;
            _parent = parent;
            _children = new List<CountryBindingNode>();
        }

        /// <summary>
        /// CountryBinding files a root node under its Key when it is added, so changing the key
        /// afterwards does not move that dictionary entry.
        /// </summary>
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public CountryBindingNode Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        /// <summary>
        /// Follows Parent links upward; a node without a parent returns itself.
        /// </summary>
        public CountryBindingNode Root
        {
            get
            {
                CountryBindingNode node = this;

                while (node.Parent != null)
                {
                    node = node.Parent;
                }

                return node;
            }
        }

        /// <summary>
        /// Looks only at direct children, not grandchildren; keys that do not resolve are skipped.
        /// </summary>
        public IList<CountryBindingNode> Countries
        {
            get
            {
                IList<CountryBindingNode> list = new List<CountryBindingNode>();

                foreach (var node in _children)
                {
                    Type type;
                    if (ConfigurationKey.TryResolveKeyType(key: node.Key, type: out type))
                    {
                        if (type == typeof (CountryConfiguration))
                        {
                            list.Add(item: node);
                        }
                    }
                }
                return list.ToArray();
            }
        }

        public IList<CountryBindingNode> Languages
        {
            get
            {
                IList<CountryBindingNode> list = new List<CountryBindingNode>();

                foreach (var node in _children)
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

        [Required]
        public string Name
        {
            // Worked out from the key on every read; there is no separate stored name.
            get { return ConfigurationKey.ConvertToName(configurationKey: _key); }
        }

        /// <summary>
        /// Returns the live child list, so items added to it directly do not get their Parent set
        /// the way AddCountryBindingNode sets it.
        /// </summary>
        public IList<CountryBindingNode> BindingNodes
        {
            get { return _children; }
        }

        public IDictionary<string, CountryBindingNode> Descendents
        {
            get { return FindDescendents(this); }
        }

        /// <summary>
        /// Fills the map depth-first, adding each child before that child's own descendants; the
        /// starting node is not included. Dictionary.Add throws ArgumentException if two
        /// descendants share a Key.
        /// </summary>
        public static IDictionary<string, CountryBindingNode> FindDescendents(CountryBindingNode bindingNode)
        {
            if (bindingNode == null)
            {
                throw new ArgumentNullException("bindingNode");
            }

            Dictionary<string, CountryBindingNode> descendents = new Dictionary<string, CountryBindingNode>();

            if (bindingNode._children.Count < 0)
            {
                return descendents;
            }

            foreach (CountryBindingNode node in bindingNode._children)
            {
                descendents.Add(node.Key, node);

                foreach (var keyValuePair in FindDescendents(node))
                {
                    descendents.Add(keyValuePair.Key, keyValuePair.Value);
                }
            }

            return descendents;
        }

        /// <summary>
        /// Gathers nodes from this one up to the root, then reverses the list. For a country under
        /// a language root, the result is [root, country], so it always starts at the root and ends
        /// with this node.
        /// </summary>
        public CountryBindingNode[] GetPath()
        {
            CountryBindingNode bindingNode = this;
            List<CountryBindingNode> path = new List<CountryBindingNode>();

            do
            {
                path.Add(bindingNode);
                bindingNode = bindingNode.Parent;
            }
            while (bindingNode != null);

            path.Reverse();

            return path.ToArray();
        }

        /// <summary>
        /// Sets the child's Parent as well as adding it to the list, so Root and GetPath from the
        /// child reach this node.
        /// </summary>
        public void AddCountryBindingNode(CountryBindingNode bindingNode)
        {
            if (bindingNode == null)
            {
                throw new ArgumentNullException("bindingNode");
            }

            _children.Add(bindingNode);
            bindingNode.Parent = this;
        }

        public void RemoveCountryBindingNode(CountryBindingNode bindingNode)
        {
            if (bindingNode == null)
            {
                throw new ArgumentNullException("bindingNode");
            }

            // List.Remove does nothing when the node is not a child, but Parent is still cleared
            // on the next line.
            _children.Remove(bindingNode);
            bindingNode.Parent = null;
        }
    }
}
