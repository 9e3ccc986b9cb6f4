using Synonor.Drademex.Standardize.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Synonor.Drademex.Standardize.Formatting
{
    /// <summary>
    /// A bag of key-value pair that can be accessed similar to a tree
    /// structure.
    ///
    /// <example>
    /// Certain methods may accept an element object to performs its operation;
    /// and when the Name property is being access, this will return in the
    /// example below
    /// parentElement.childOne.Name => parentElement.childOne
    ///
    /// </example>
    /// See remarks for more details on the rules use in this class for
    /// adding/updating/removing sub-elements from a <see cref="Element"/>
    /// instance.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The addSubElement method will throw <see
    /// cref="InvalidOperationException"/> when sub-element with the same name
    /// already exist.
    /// The updateSubElement method will throw <see
    /// cref="InvalidOperationException"/> when updating a sub-element that does
    /// not exist.
    /// </para>
    /// </remarks>
    /// <example>
    /// <para>
    /// Please consider the following item format scenario in order to better
    /// understand how lines and element work together.
    /// </para>
    /// <para>
    /// Assume there are two item formats defined such as, "English" and
    /// "French". And say both have exactly three lines defined. So, we might
    /// have:
    /// <list type="number">
    /// <item><term>English</term></item>
    /// <item><term>Line 1: "@PURL@ changes to @CURL@."</term></item>
    /// <item><term>Line 2: "This URL </term></item>
    /// <item><term>Line 3: "was last updated on @LAST_UPDATE_DATE@."</term></item>
    /// <item><term>French</term></item>
    /// <item><term>Line 1: "L'adresse URL d'origine @PURL@ passe @CURL@."</term></item>
    /// <item><term>Line 2: "L'adresse URL </term></item>
    /// <item><term>Line 3: "a été mise à jour le @LAST_UPDATE_DATE@."</term></item>
    /// </list>
    /// </para>
    /// <para>
    /// Now, we might create a Tree of elements like this:
    /// <code>
    /// var root = new Element("Root", null);
    /// var urls = root.AddSubElement("urls", null);
    /// var updated = root.AddSubElement("updated", null);
    ///
    /// // urls
    /// var previous = urls.AddSubElement("PURL", "http://somewebsite.com/1.html");
    /// var current = urls.AddSubElement("CURL", "http://somewebsite.com/2.html");
    ///
    /// // updated
    /// var date = updated.AddSubElement("LAST_UPDATE_DATE", "2014-09-18");
    /// </code>
    /// </para>
    /// <para>
    /// Finally, the Element instance `root` should be passed to a
    /// <see cref="FormatSession"/> to apply the formatting against the provided
    /// format lines.
    /// </para>
    /// </example>
    public class Element
    {
        #region Private Field
        /// <summary>
        /// Never null: the setter stores string.Empty for null or empty input.
        /// </summary>
        private string _value;
        /// <summary>
        /// The dictionary is created only when children are first accessed, so leaf elements never
        /// allocate it. Names are compared case-sensitively.
        /// </summary>
        private Lazy<Dictionary<string,Element>> _subElements;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Element"/> class.
        /// </summary>
        /// <param name="name">
        /// The name of the element.
        /// </param>
        /// <param name="value">
        /// The value of the element.
        /// </param>
        public Element(string name, string value)
            : this(name, value, null)
        {

        }

        /// <summary>
        /// Only AddSubElement passes a parent, so Parent is set once at creation and a child always
        /// belongs to exactly one element.
        /// </summary>
        private Element(string name, string value, Element parent)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Name is null or empty.", "name");
            }
            Name = name;
            Value = value;
            this.Parent = parent;
            // Lazy with default thread safety, so concurrent first access still creates a single
            // dictionary.
            _subElements = new Lazy<Dictionary<string, Element>>(() => { return new Dictionary<string, Element>(); });
        }
        #endregion
        #region Public Method
        /// <summary>
        /// Gets the full name, which includes the parent element(s).
        /// </summary>
        public string FullName
        {
            // Walks up to the root on each call. For example, a child "PURL" under "urls" under
            // "Root" gives "Root.urls.PURL".
            get
            {
                string fullname = Name;
                for (Element ancestor = Parent; ancestor != null; ancestor = ancestor.Parent)
                {
                    fullname = ancestor.Name + "." + fullname;
                }
                return fullname;
            }
        }

        /// <summary>
        /// Gets the name of the element.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets the value of the element.
        /// </summary>
        public string Value
        {
            get
            {
                return this._value;
            }
            set
            {
                // Null and empty are stored the same way, so a reader never sees null.
                if (string.IsNullOrEmpty(value))
                    this._value = string.Empty;
                else
                    this._value = value;
            }
        }

        /// <summary>
        /// Gets the parent of the element.
        /// </summary>
        public Element Parent { get; private set; }

        /// <summary>
        /// Gets the sub-elements of this element instance.
        /// </summary>
        public ReadOnlyCollection<Element> SubElements
        {
            get
            {
                // Returns a snapshot copy. Later adds or removes do not change a collection
                // already returned, and callers cannot modify the internal dictionary.
                var element = _subElements.Value.Values;
                return element.ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the sub-element of this element instance. If the sub-element
        /// with the given name does not exist, this method returns null.
        /// </summary>
        /// <param name="name">
        /// The name of the sub-element.
        /// </param>
        /// <returns>
        /// An instance of <see cref="Element"/> pertinent to the given name.
        /// </returns>
        public Element GetSubElement(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Name is null or empty.", "name");
            }
            string elementName = name;
            // A missing name returns null rather than throwing; only a null or empty name throws.
            if (_subElements.Value.ContainsKey(elementName))
                return _subElements.Value[elementName];
            else
                return null;
        }

        /// <summary>
        /// Add a new sub-element for this element instance.
        /// </summary>
        /// <param name="name">
        /// The name of the new sub-element.
        /// </param>
        /// <param name="value">
        /// The value of the new sub-element.
        /// </param>
        /// <returns>
        /// An instance of <see cref="Element"/>
        /// </returns>
        /// <exception cref="InvalidOperationException"/>
        public Element AddSubElement(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Name is null or empty.", "name");
            }
            string elementName = name;
            // Duplicate names are rejected instead of overwritten; use UpdateSubElement to change
            // a value.
            if (_subElements.Value.ContainsKey(elementName))
                throw new InvalidOperationException("Unable to add multiple sub-element with the same name.");

            Element element = new Element(elementName, value, this);
            _subElements.Value.Add(element.Name, element);
            return element;
        }

        /// <summary>
        /// Remove the sub-element with the given name from this element instance.
        /// </summary>
        /// <param name="name">
        /// The name of the sub-element to remove.
        /// </param>
        public void RemoveSubElement(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Name is null or empty.", "name");
            }
            // Removing a name that does not exist is silently ignored.
            _subElements.Value.Remove(name);
        }

        /// <summary>
        /// Updates the value of an existing sub-element of this element instance.
        /// </summary>
        /// <param name="name">
        /// The name of the sub-element to be updated.
        /// </param>
        /// <param name="value">
        /// The value of the sub-element to be updated.
        /// </param>
        /// <exception cref="InvalidOperationException"/>
        public void UpdateSubElement(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Name is null or empty.", "name");
            }
            string elementName = name;
            // Only the value changes. The child keeps its identity and its own sub-elements.
            if (_subElements.Value.ContainsKey(elementName))
                _subElements.Value[elementName].Value = value;
            else
                throw new InvalidOperationException("Unable to update sub-element that is not added.");
        }
        #endregion
    }
}
