using System;
using System.Collections.Generic;
using System.Linq;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Represents a linked gazetteer lookup.
    /// </summary>
    internal class LinkedGazetteerLookup
    {
        #region Methods
        /// <summary>
        /// Initializes a new instance of the <see cref="LinkedGazetteerLookup"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="parent">The parent.</param>
        public LinkedGazetteerLookup(string name, LinkedGazetteerLookup parent)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name", "Name is null or empty.");
            }

            if (parent == null)
            {
                this._parent = null;
            }
            else
            {
                this._parent = parent;
            }

            this._name = name;
            // Children are keyed by name, ignoring case, so two children whose names differ only
            // in case collide when added.
            this._childrens = new Dictionary<string, LinkedGazetteerLookup>(StringComparer.OrdinalIgnoreCase);
            // Postcodes and aliases also ignore case, so "ab1" and "AB1" count as the same entry.
            this._postcodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            this._aliases = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            this._isOrphanage = false;
            this._standardAbbreviation = string.Empty;
        }
        #endregion

        #region Fields
        private string _name;
        private LinkedGazetteerLookup _parent;
        private Dictionary<string, LinkedGazetteerLookup> _childrens;
        private HashSet<string> _postcodes;
        private HashSet<string> _aliases;        
        private bool _isOrphanage;
        private string _standardAbbreviation;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The <see cref="System.String"/> instance containing the name of <see cref="LinkedGazetteerLookup"/>.</value>
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        /// <summary>
        /// Gets or sets the standard abbreviation.
        /// </summary>
        /// <value>The name of the standard abbreviation.</value>
        public string StandardAbbreviation
        {
            get
            {
                return this._standardAbbreviation;
            }
            set
            {
                this._standardAbbreviation = value;
            }
        }


        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>The <see cref="LinkedGazetteerLookup"/> instance containing the parent of <see cref="LinkedGazetteerLookup"/>.</value>
        public LinkedGazetteerLookup Parent
        {
            get
            {
                return this._parent;
            }
        }

        /// <summary>
        /// Gets the name of the parent.
        /// </summary>
        /// <value>The <see cref="System.String"/> of the parent name of <see cref="LinkedGazetteerLookup"/>.</value>
        public string ParentName
        {
            get
            {
                if (this._parent != null)
                {
                    return this._parent.Name;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is orphanage.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is orphanage; otherwise, <c>false</c>.
        /// </value>
        public bool IsOrphanage
        {
            get
            {
                return this._isOrphanage;
            }
            set
            {
                this._isOrphanage = value;
            }
        }

        /// <summary>
        /// Gets the childrens.
        /// </summary>
        /// <value>The childrens of <see cref="LinkedGazetteerLookup"/> keyed by name.</value>
        public Dictionary<string, LinkedGazetteerLookup> Childrens
        {
            get
            {
                return this._childrens;
            }            
        }

        /// <summary>
        /// Gets the consolidated postcode.
        /// </summary>
        /// <value>The <see cref="System.String"/> list of the consolidated postcode of <see cref="LinkedGazetteerLookup"/>.</value>
        public IEnumerable<string> ConsolidatedPostcode
        {
            // Builds a fresh sorted set on every read by walking the whole subtree, so each access
            // costs time in proportion to the subtree size.
            get
            {
                SortedSet<string> postcodes = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);

                foreach (string postcode in this._postcodes)
                {
                    postcodes.Add(postcode);
                }

                foreach (LinkedGazetteerLookup child in this._childrens.Values)
                {
                    // Recurses through every child, so the result is the union of this node's
                    // postcodes and all of its descendants' postcodes, sorted ignoring case.
                    foreach (string childPostcode in child.ConsolidatedPostcode)
                    {
                        if (!postcodes.Contains(childPostcode))
                        {
                            postcodes.Add(childPostcode);
                        }
                    }
                }

                return postcodes;
            }
        }

        /// <summary>
        /// Gets the aliases.
        /// </summary>
        /// <value>The <see cref="System.String"/> list of the aliases of <see cref="LinkedGazetteerLookup"/>.</value>
        public IEnumerable<string> Aliases
        {
            get
            {
                return this._aliases;
            }
        }
        #endregion 

        #region Methods
        /// <summary>
        /// Adds the postcode(s) to the instance.
        /// </summary>
        /// <param name="postcodes">The post code(s).</param>
        /// <exception cref="ArgumentNullException">Argument exception is thrown when post code(s) is/are null.</exception>
        public void AddPostcode(IEnumerable<string> postcodes)
        {
            if (postcodes == null)
            {
                throw new ArgumentNullException("postcodes");
            }

            foreach (string postcode in postcodes)
            {
                this.AddPostcode(postcode);
            }
        }

        /// <summary>
        /// Adds the postcode to the instance.
        /// </summary>
        /// <param name="postcode">The post code.</param>
        /// <exception cref="ArgumentNullException">Argument exception is thrown when postcode is null or empty.</exception>
        public void AddPostcode(string postcode)
        {
            if (string.IsNullOrEmpty(postcode))
            {
                throw new ArgumentNullException("postcode", "Postcode is null or empty.");
            }

            // A postcode belongs to the deepest node that claims it: every ancestor that holds the
            // same postcode drops it. For example, adding "X1" to a street removes "X1" from its
            // town and its county.
            LinkedGazetteerLookup parent = this.Parent;

            // Walks up to the root. This ends only because Parent links are set once in the
            // constructor and a node can only become a parent through AddChildren, so no cycle can
            // form.
            while (parent != null)
            {
                if (parent._postcodes.Contains(postcode))
                {
                    parent._postcodes.Remove(postcode);
                }
                parent = parent.Parent;
            }

            if (!this._postcodes.Contains(postcode))
            {
                this._postcodes.Add(postcode);
            }
        }

        /// <summary>
        /// Adds the aliases to the instance.
        /// </summary>
        /// <param name="aliases">The aliases.</param>
        /// <exception cref="ArgumentNullException">Argument exception is thrown when aliases is null.</exception>
        public void AddAliases(IEnumerable<String> aliases)
        {
            if (aliases == null)
            {
                throw new ArgumentNullException("aliases", "Aliases is null.");
            }

            foreach (string alias in aliases)
            {
                this.AddAlias(alias);
            }
        }

        /// <summary>
        /// Adds the alias to the instance.
        /// </summary>
        /// <param name="alias">The alias.</param>
        /// <exception cref="ArgumentNullException">Argument exception is thrown when alias is null or empty.</exception>
        public void AddAlias(string alias)
        {
            if (string.IsNullOrEmpty(alias))
            {
                throw new ArgumentNullException("alias", "Alias is null or empty.");
            }

            if (!this._aliases.Contains(alias))
            {
                this._aliases.Add(alias);
            }
        }

        /// <summary>
        /// Adds the children to the instance.
        /// </summary>
        /// <param name="childrenName">Name of the children.</param>
        /// <returns>The added <see cref="LinkedGazetteerLookup"/> instance.</returns>
        public LinkedGazetteerLookup AddChildren(string childrenName)
        {
            LinkedGazetteerLookup children = new LinkedGazetteerLookup(childrenName, this);
            // Dictionary.Add throws ArgumentException when a child with this name, ignoring case,
            // already exists. The constructor throws first if the name is null or empty.
            this._childrens.Add(children.Name, children);

            return children;
        }

        /// <summary>
        /// Updates the children postcode.
        /// </summary>
        /// <param name="childrenName">Name of the children.</param>
        /// <param name="postcode">The postcode.</param>
        public void UpdateChildrenPostcode(string childrenName, string postcode)
        {
            LinkedGazetteerLookup children;

            // When no child has this name, the postcode is silently ignored.
            if (this.TryGetChildren(childrenName, out children))
            {
                children.AddPostcode(postcode);
            }
        }

        /// <summary>
        /// Tries the get children.
        /// </summary>
        /// <param name="childrenName">Name of the children.</param>
        /// <param name="children">The children.</param>
        /// <returns>The <see cref="System.Boolean"/> on wether the instance contain the specified children <paramref name="children"/>.</returns>
        /// <exception cref="ArgumentNullException">Argument exception is thrown when children name is null or empty.</exception>
        public bool TryGetChildren(string childrenName, out LinkedGazetteerLookup children)
        {
            if (string.IsNullOrEmpty(childrenName))
            {
                throw new ArgumentNullException("childrenName", "Children name is null or empty.");
            }

            return this._childrens.TryGetValue(childrenName, out children);
        }
        #endregion
    }    
}
