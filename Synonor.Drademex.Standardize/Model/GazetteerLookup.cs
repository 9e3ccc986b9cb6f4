using Synonor.Drademex.Standardize.Model.Validator;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Represents a single gazetteer lookup.
    /// </summary>
    [Serializable]
    public class GazetteerLookup
    {
        private Guid _id;
        private Guid? _parentId;
        private List<string> _aliases = new List<string>();
        private List<string> _postcodes = new List<string>();
        private string _value;
        private string _standardAbbreviation;

        /// <summary>
        /// Initializes a new instance of GazetteerLookup.
        /// </summary>
        public GazetteerLookup(Guid id, Guid? parentId, IEnumerable<string> aliases, IEnumerable<string> postcodes, string value, string standardAbbreviation)
        {
            if (aliases == null)
            {
                throw new ArgumentNullException("aliases");
            }

            if (postcodes == null)
            {
                throw new ArgumentNullException("postcodes");
            }

            // Lists are filled through the Add methods so aliases and postcodes begin sorted.
            AddAliases(aliases);
            AddPostcodes(postcodes);

            _id = id;
            _parentId = parentId;
            _value = value;
            _standardAbbreviation = standardAbbreviation;
        }

        /// <summary>
        /// Initialize a new parameter-less instance of GazetteerLookup.
        /// </summary>
        public GazetteerLookup()
            : this(Guid.NewGuid(), null, new List<string>(), new List<string>(), string.Empty, string.Empty)
        { 
        }

        /// <summary>
        /// Gets or sets GazetteerLookup Id.
        /// </summary>
        public Guid Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        /// <summary>
        /// Gets or sets the parent ID of the gazetteer lookup. 
        /// </summary>
        public Guid? ParentId
        {
            get
            {
                return _parentId;
            }
            set
            {
                _parentId = value;
            }
        }

        /// <summary>
        /// Gets aliases.
        /// </summary>
        public ReadOnlyCollection<string> Aliases
        {
            get
            {
                return _aliases.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets postcodes.
        /// </summary>
        public ReadOnlyCollection<string> Postcodes
        {
            get
            {
                return _postcodes.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets or sets gazetteer lookup value. This value cannot be an empty string.
        /// </summary>
        [Required]
        [Range(0, 105)]
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        /// <summary>
        /// Gets or sets gazetteer lookup standard abbreviation.
        /// </summary>
        public string StandardAbbreviation
        {
            get
            {
                return _standardAbbreviation;
            }
            set
            {
                _standardAbbreviation = value;
            }
        }

        /// <summary>
        /// Adds gazetteer alias.
        /// </summary>
        /// <param name="alias">Specifies gazetteer alias to be added.</param>
        public void AddAlias(string alias)
        {
            _aliases.Add(alias);
            // The list is re-sorted after each single addition, keeping Aliases in order.
            _aliases.Sort();
        }

        /// <summary>
        /// Adds gazetteer aliases.
        /// </summary>
        /// <param name="aliases">Specifies the gazetteer aliases to be added.</param>
        public void AddAliases(IEnumerable<string> aliases)
        {
            if (aliases == null)
            {
                throw new ArgumentNullException("aliases");
            }

            _aliases.AddRange(aliases);
            _aliases.Sort();
        }

        /// <summary>
        /// Adds a gazetteer postcode.
        /// </summary>
        /// <param name="postcode">Specifies the postcode to be added.</param>
        public void AddPostcode(string postcode)
        {
            // Unlike AddPostcodes, this does not sort, so a postcode added here can leave
            // Postcodes out of order.
            _postcodes.Add(postcode);
        }

        /// <summary>
        /// Adds gazetteer postcodes.
        /// </summary>
        /// <param name="postcodes">Specifies the gazetteer postcodes to be added.</param>
        public void AddPostcodes(IEnumerable<string> postcodes)
        {
            if (postcodes == null)
            {
                throw new ArgumentNullException("postcodes");
            }

            _postcodes.AddRange(postcodes);
            // Duplicates are kept; sorting only orders them.
            _postcodes.Sort();
        }
    }
}
