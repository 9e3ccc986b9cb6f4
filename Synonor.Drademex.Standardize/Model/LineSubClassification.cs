/*
 * A named sub-classification with an ordered list of atomic component names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Synonor.Drademex.Standardize.Model.Validator;

namespace Synonor.Drademex.Standardize.Model
{
    [Serializable]
    public class LineSubClassification : ModelBase
    {
        private string _name;
        private List<string> _atomicComponents = new List<string>();

        public LineSubClassification()
            : this(string.Empty, null)
        {
        }

        /// <summary>
        /// Accepts null or no components, and skips null and empty strings in the array. Example:
        /// ("X", "A", "", null, "B") keeps "A" and "B". AddAtomicComponents itself does not filter,
        /// so calling it directly stores empty or null values.
        /// </summary>
        public LineSubClassification(string name, params string[] atomicComponents)
        {
            Name = name;

            if (atomicComponents != null)
            {
                foreach (string component in atomicComponents)
                {
                    if (!string.IsNullOrEmpty(component))
                    {
                        AddAtomicComponents(component);
                    }
                }
            }
        }

        [Required]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public ReadOnlyCollection<string> AtomicComponents
        {
            // A read-only view over the live list, so later additions show through it.
            get { return _atomicComponents.AsReadOnly(); }
        }

        public void AddAtomicComponents(string atomicComponent)
        {
            _atomicComponents.Add(atomicComponent);
        }
    }
}
