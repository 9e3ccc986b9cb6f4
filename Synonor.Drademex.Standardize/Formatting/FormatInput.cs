using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Synonor.Drademex.Standardize.Formatting
{
    /// <summary>
    /// Represents a class use to store input elements to be formatted.
    /// </summary>
    public class FormatInput : IFormatInput
    {
        #region private members

        /// <summary>
        /// List of format input elements
        /// </summary>
        private List<Element> _elements;

        #endregion 

        /// <summary>
        /// Initializes a new instance of the <see cref="FormatInput"/> class.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">layoutCountry</exception>
        public FormatInput():this(string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormatInput"/> class.
        /// </summary>
        /// <param name="layoutCountry">The layout country.</param>
        /// <exception cref="System.ArgumentNullException">layoutCountry</exception>
        public FormatInput(string layoutCountry)
        {
            // Null is rejected but an empty string is accepted, so the parameterless constructor
            // yields an input with an empty layout country.
            if (layoutCountry == null)
            {
                throw new ArgumentNullException("layoutCountry");
            }
            _elements = new List<Element>();
            LayoutCountry = layoutCountry;
        }

        #region public methods

        /// <summary>
        /// Gets the element list.
        /// </summary>
        /// <value>The element list.</value>
        public ReadOnlyCollection<Element> Elements
        {
            get
            {
                // Callers get a read-only view of the live list, so elements added later through
                // AddElement show up in a view taken earlier.
                return _elements.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the layout country.
        /// </summary>
        /// <value>The layout country.</value>
        public string LayoutCountry
        {
            get; private set;
        }

        /// <summary>
        /// Add input element to format.
        /// </summary>
        /// <param name="elementName">Element name for identification. Example: Postcode</param>
        /// <param name="elementValue">Element value used by format engine.</param>
        /// <exception cref="System.ArgumentNullException">elementName
        /// or
        /// elementValue</exception>
        public void AddElement(string elementName, string elementValue)
        {
            // Only null and empty are rejected; a name such as "a..b" still splits into segments
            // that include an empty name.
            if (string.IsNullOrEmpty(elementName))
            {
                throw new ArgumentNullException("elementName");
            }

            if(elementValue == null)
            {
                throw new ArgumentNullException("elementValue");
            }

            // A dotted name addresses a nested element, e.g. "Address.Postcode" splits into
            // ["Address", "Postcode"]: root element "Address" with sub-element "Postcode".
            string[] splitElement = elementName.Split('.');

            UpdateElements(splitElement, elementValue);
        }

        /// <summary>
        /// Attempts to find the element in the input.
        /// </summary>
        /// <param name="elementName">Name.</param>
        /// <param name="element">The element.</param>
        /// <returns>True if element was found, False otherwise</returns>
        /// <exception cref="System.ArgumentNullException">elementName</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">elementName;Must have at least one element name.</exception>
        public bool TryGetElement(string elementName, out Element element)
        {
            if(string.IsNullOrEmpty(elementName))
            {
                throw new ArgumentNullException("elementName");
            }

            // String.Split always returns at least one entry, so after the empty check above this
            // array is never shorter than one.
            string[] names = elementName.Split('.');

            if(names.Length < 1)
            {
                throw new ArgumentOutOfRangeException("elementName", "Must have at least one element name.");
            }

            // The out parameter must be assigned before any early return, so it starts as null and
            // stays null when no match is found.
            element = null;

            // Root names match case-insensitively, so "postcode" finds an element added as
            // "Postcode".
            Element rootElement = Elements.FirstOrDefault(x => x.Name.Equals(names[0], StringComparison.OrdinalIgnoreCase));

            if(rootElement == null)
            {
                return false;
            }

            // The walk starts at index 1 because index 0 has already been resolved to the root;
            // any missing segment ends the lookup with false.
            for (int i = 1; i < names.Length; i++)
            {
                Element subElement = rootElement.GetSubElement(names[i]);

                if(subElement == null)
                {
                    return false;
                }
                else
                {
                    rootElement = subElement;
                }
            }

            element = rootElement;
            return true;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Updates the elements.
        /// </summary>
        /// <param name="names">The names.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">names;Must have at least 1 name.</exception>
        private void UpdateElements(string[] names, string value)
        {
            if(names.Length < 1)
            {
                throw new ArgumentOutOfRangeException("names", "Must have at least 1 name.");
            }

            // The lookup is case-insensitive, so adding "postcode" after "Postcode" updates the
            // same element instead of creating a duplicate.
            Element curElement = Elements.FirstOrDefault(x => x.Name.Equals(names[0], StringComparison.OrdinalIgnoreCase));

            if (curElement == null)
            {
                // Roots and intermediate segments that don't exist yet are created with empty
                // values; only the last segment gets the supplied value.
                curElement = new Element(names[0], string.Empty);
                _elements.Add(curElement);
            }

            for (int i = 1; i < names.Length; i++)
            {
                Element subElement = curElement.GetSubElement(names[i]);
                if (subElement == null)
                {
                    subElement = curElement.AddSubElement(names[i], string.Empty);
                }
                curElement = subElement;
            }

            // An element that already exists is overwritten, so adding the same name twice keeps
            // the last value.
            curElement.Value = value;
        }

        #endregion
    }
}
