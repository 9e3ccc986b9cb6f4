/*
 * Describes a line classification: a required name and classification type, a display order, and
 * three ordered lists of probability contributors, atomic components and sub-classifications. The
 * lists are private and grow only through their Add methods, which append without checking for
 * null or duplicates. The read-only properties are views over the live lists, so later additions
 * show through them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Synonor.Drademex.Standardize.Model.Validator;

namespace Synonor.Drademex.Standardize.Model
{
    [Serializable]
    public class LineClassification : ConfigurationModelBase
    {
        private string _name;
        private List<string> _probabilityContributors = new List<string>();
        private List<string> _atomicComponents = new List<string>();
        private List<LineSubClassification> _lineSubClassfication = new List<LineSubClassification>();
        private ClassificationType _classificationType;
        private int _displayOrder;

        /// <summary>
        /// The default instance has an empty name, ClassificationType's default value and display
        /// order 0.
        /// </summary>
        public LineClassification()
            : this(string.Empty)
        {
        }

        public LineClassification(string name)
        {
            Name = name;
        }

        [Required]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [Required]
        public ClassificationType ClassificationType
        {
            get { return _classificationType; }
            set { _classificationType = value; }
        }

        public ReadOnlyCollection<string> ProbabilityContributors
        {
            get { return _probabilityContributors.AsReadOnly(); }
        }

        public ReadOnlyCollection<string> AtomicComponents
        {
            get { return _atomicComponents.AsReadOnly(); }
        }

        public ReadOnlyCollection<LineSubClassification> LineSubClassification
        {
            get { return _lineSubClassfication.AsReadOnly(); }
        }

        public int DisplayOrder
        {
            get { return _displayOrder; }
            set { _displayOrder = value; }
        }

        /// <summary>
        /// Items keep their insertion order, and the same string can be added more than once.
        /// </summary>
        public void AddProbabilityContributor(string probabilityContributor)
        {
            _probabilityContributors.Add(probabilityContributor);
        }

        public void AddAtomicComponents(string atomicComponent)
        {
            _atomicComponents.Add(atomicComponent);
        }

        public void AddLineSubClassification(LineSubClassification lineSubClassification)
        {
            _lineSubClassfication.Add(lineSubClassification);
        }
    }
}
