using Synonor.Drademex.Standardize.Model;
using Synonor.Drademex.Standardize.Normalization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Synonor.Drademex.Standardize.Standardization
{
  /// <summary>
  /// Accumulates standardization output. Items derived from gazetteers stay pending until a
  /// DeriveGazetteerBestFit call moves them into the classified lines or the atomic components.
  /// </summary>
  public class StandardizeResult: IStandardizeResult
  {
    private List<ClassifiedLineItem> _classifiedItem;
    private List<ClassifiedLineItem> _atomicComponents;
    private List<ClassifiedLineItem> _derivedGazetteerItem;
    private List<StandardizeEvent> _eventList;
    private CountryDetail _country;
    private NormalizationProcess _normalizationProcess;
    public StandardizeResult() : this(new NormalizationProcess())
    {
    }

    /// <summary>
    /// Full name of the postcode atomic component, matched case-insensitively against pending
    /// gazetteer entries.
    /// </summary>
    private readonly string postcodeAtomic = string.Concat("Postcode", ".", "Postcode");

    /// <summary>
    /// The normalization process is shared with Normalize and also supplies part of EventList, so
    /// it must not be null.
    /// </summary>
    internal StandardizeResult(NormalizationProcess normalizationProcess)
    {
      if (normalizationProcess == null)
      {
        throw new ArgumentNullException(nameof(normalizationProcess));
      }

      _normalizationProcess = normalizationProcess;
      _classifiedItem = new List<ClassifiedLineItem>();
      _atomicComponents = new List<ClassifiedLineItem>();
      _derivedGazetteerItem = new List<ClassifiedLineItem>();
      _eventList = new List<StandardizeEvent>();
      _country = null;
    }

    /// <summary>
    /// Detail of the country
    /// </summary>
    public CountryDetail Country
    {
      get { return _country; }
      set { _country = value; }
    }

    /// <summary>
    /// Gets all classified lines in sorted order.
    /// </summary>
    public ReadOnlyCollection<ClassifiedLineItem> ClassifiedLines => _classifiedItem.OrderBy(item => item.Name, new ClassificationNaturalOrderComparer()).ToList().AsReadOnly();

    /// <summary>
    /// Gets all atomic components in sorted order.
    /// </summary>
    public ReadOnlyCollection<ClassifiedLineItem> AtomicComponents => _atomicComponents.OrderBy(item => item.Name, new AtomicComponentNaturalOrderComparer()).ToList().AsReadOnly();

    /// <summary>
    /// Gets all event generated during standardization 
    /// </summary>
    public ReadOnlyCollection<StandardizeEvent> EventList => _eventList.Concat(_normalizationProcess.EventRaised).ToList().AsReadOnly();

    /// <summary>
    /// Retrieves all the classified line associate to the classification name
    /// </summary>
    /// <param name="classificationName"> Name of the classification that needs to be inquired </param>
    /// <returns> A list of classified line for the inquired classification name </returns>
    public ReadOnlyCollection<ClassifiedLineItem> GetLine(string classificationName)
    {
      List<ClassifiedLineItem> result = new List<ClassifiedLineItem>();
      // Matching ignores case, so "postcode" and "Postcode" return the same lines. The result is
      // in insertion order, not the sorted order of ClassifiedLines.
      IEnumerable<ClassifiedLineItem> resultData = _classifiedItem.Where((classifiedItem) => { return classifiedItem.Name.Equals(classificationName, StringComparison.OrdinalIgnoreCase); });
      result.AddRange(resultData);
      return result.AsReadOnly();
    }

    /// <summary>
    /// Retrieves all the classified line associated to the Atomic Components
    /// </summary>
    /// <param name="atomicName"> Name of the Atomic component that needs to be inquired </param>
    /// <returns> A list of classified line for the inquired Atomic component </returns>
    public ReadOnlyCollection<ClassifiedLineItem> GetItem(string atomicName)
    {
      // A null atomicName throws here, because Equals is called on it. An unknown name yields an
      // empty collection.
      return _atomicComponents.Where((component) => { return atomicName.Equals(component.Name, StringComparison.OrdinalIgnoreCase); }).ToList().AsReadOnly();
    }

    /// <summary>
    /// Normalize all classified and atomic items using normalization operation given
    /// </summary>
    /// <param name="normalizationElement">Element that will be normalize</param>
    /// <param name="normalizationOperations">The operation that will be used to normlize <see cref="NormalizationOperation"/></param>
    public void Normalize(string normalizationElement, params NormalizationOperation[] normalizationOperations)
    {
      _normalizationProcess.Normalize(this, normalizationElement, normalizationOperations);
    }

    /// <summary>
    /// Normalize all classified and atomic items of the element to the given state
    /// </summary>
    /// <param name="normalizationElement">Element that will be normalize</param>
    /// <param name="normalizationState">The state to bring the element to <see cref="NormalizationState"/></param>
    public void Normalize(string normalizationElement, NormalizationState normalizationState)
    {
      _normalizationProcess.Normalize(this, normalizationElement, new[] { normalizationState });
    }

    /// <summary>
    /// Drives the gazetteers using BestFit into a classification
    /// </summary>
    public void DeriveGazetteerBestFit()
    {
      // With nothing pending this is a no-op, so calling it repeatedly is harmless.
      if (_derivedGazetteerItem.Count.Equals(0))
      {
        return; //No gazetteers to acces.
      }

      // The "Postcode.Postcode" entry is diverted to the atomic components before the loop. It
      // does not get a derivation event and does not appear among the classified lines. Every
      // other pending entry is reported and classified.
      ClassifiedLineItem postcodeGazetteer = _derivedGazetteerItem.FirstOrDefault(gazetteer => postcodeAtomic.Equals(gazetteer.Name, StringComparison.OrdinalIgnoreCase));

      if (postcodeGazetteer != null)
      {
        _atomicComponents.Add(postcodeGazetteer);
        _derivedGazetteerItem.Remove(postcodeGazetteer);
      }

      foreach (ClassifiedLineItem gazetteer in _derivedGazetteerItem)
      {
        _normalizationProcess.RaiseDerivationEvent(gazetteer);
        _classifiedItem.Add(gazetteer);
      }
      // Clearing afterwards keeps the list unmodified during the foreach. A second call then
      // returns early because nothing is pending.
      _derivedGazetteerItem.Clear();
    }

    /// <summary>
    /// Drives the gazetteers using BestFit into a classification
    /// </summary>
    /// <param name="gazetteerElement">Element that will be tranformed</param>
    public void DeriveGazetteerBestFit(string gazetteerElement)
    {
      // Only the first pending entry whose name equals gazetteerElement (ignoring case) is moved.
      // Other entries with the same name remain pending.
      if (string.IsNullOrEmpty(gazetteerElement))
      {
        throw new ArgumentException("Gazetteer element should not be null or empty.", nameof(gazetteerElement));
      }
      if (_derivedGazetteerItem.Count.Equals(0))
      {
        return; //No gazetteers to acces.
      }

      ClassifiedLineItem gazetteer = _derivedGazetteerItem.FirstOrDefault(gazetteer1 => gazetteerElement.Equals(gazetteer1.Name, StringComparison.OrdinalIgnoreCase));

      if (gazetteer == null)
      {
        return;
      }

      _normalizationProcess.RaiseDerivationEvent(gazetteer);
      _classifiedItem.Add(gazetteer);
      _derivedGazetteerItem.Remove(gazetteer);
      // The extra postcode step runs only for the element "Postcode".
      if (!gazetteerElement.Equals("Postcode", StringComparison.OrdinalIgnoreCase))
      {
        return;
      }
      // After moving the named "Postcode" entry, the matching "Postcode.Postcode" entry (if still
      // pending) becomes an atomic component rather than a classified line, and it raises no
      // derivation event.
      ClassifiedLineItem postcodeGazetteer = _derivedGazetteerItem.FirstOrDefault(gazetteer1 => postcodeAtomic.Equals(gazetteer1.Name, StringComparison.OrdinalIgnoreCase));

      if (postcodeGazetteer == null)
      {
        return;
      }

      _atomicComponents.Add(postcodeGazetteer);
      _derivedGazetteerItem.Remove(postcodeGazetteer);
    }

    internal void InsertClassification(string name, string value)
    {
      InsertClassification(name, value, Array.Empty<TransformationValue>());
    }

    internal void InsertClassification(string name, IEnumerable<TransformationValue> transformValues)
    {
      // The value is computed from the transform values before they are null-checked, so a null
      // transformValues may fail inside CreateValue rather than at the check below.
      InsertClassification(name, ClassifiedLineItem.CreateValue(transformValues), transformValues);
    }

    internal void InsertClassification(string name, string value, IEnumerable<TransformationValue> transformValues)
    {
      // An empty name is rejected as well as null. InsertDerivedClassification rejects only null,
      // so derived entries may carry an empty name.
      if (string.IsNullOrEmpty(name))
      {
        throw new ArgumentException("Name cannot be null", nameof(name));
      }
      if (value == null)
      {
        throw new ArgumentNullException(nameof(value), "Value cannot be null");
      }
      if (transformValues == null)
      {
        throw new ArgumentNullException(nameof(transformValues), "Transform values cannot be null");
      }

      ClassifiedLineItem cli = new ClassifiedLineItem(name, value, transformValues);

      _classifiedItem.Add(cli);
    }

    internal void InsertDerivedClassification(string name, IEnumerable<TransformationValue> transformValues)
    {
      InsertDerivedClassification(name, ClassifiedLineItem.CreateValue(transformValues), transformValues);
    }

    internal void InsertDerivedClassification(string name, string value, IEnumerable<TransformationValue> transformValues)
    {
      if (name == null)
      {
        throw new ArgumentNullException(nameof(name), "name cannot be null");
      }
      if (value == null)
      {
        throw new ArgumentNullException(nameof(value), "Value cannot be null");
      }
      if (transformValues == null)
      {
        throw new ArgumentNullException(nameof(transformValues), "Transform values cannot be null");
      }

      ClassifiedLineItem cli = new ClassifiedLineItem(name, value, transformValues);

      _derivedGazetteerItem.Add(cli);
    }

    /// <summary>
    /// Unlike the name-based overload, this adds the item without any null check.
    /// </summary>
    internal void InsertAtomicComponent(ClassifiedLineItem atomicComponent)
    {
      _atomicComponents.Add(atomicComponent);
    }

    internal void InsertAtomicComponents(IEnumerable<ClassifiedLineItem> atomicComponents)
    {
      _atomicComponents.AddRange(atomicComponents);
    }

    internal void InsertAtomicComponent(string name, IEnumerable<TransformationValue> transformValue)
    {
      if (string.IsNullOrEmpty(name))
      {
        throw new ArgumentException("Name cannot be null", nameof(name));
      }
      if (transformValue == null)
      {
        throw new ArgumentNullException(nameof(transformValue), "Transform Value cannot be null");
      }
      string value = ClassifiedLineItem.CreateValue(transformValue);
      ClassifiedLineItem atomicComponent = new ClassifiedLineItem(name, value, transformValue);
      _atomicComponents.Add(atomicComponent);
    }

    internal void InsertEvent(StandardizeEvent eventToAdd)
    {
      // Deduplication is by TypeId only. A later event with the same TypeId is dropped even if its
      // other data differs, so the first one inserted wins.
      if (_eventList.Any((e) => { return e.TypeId.Equals(eventToAdd.TypeId); })) { return; }
      _eventList.Add(eventToAdd);
    }

    internal void InsertEvents(IEnumerable<StandardizeEvent> eventList)
    {
      foreach (StandardizeEvent eventToAdd in eventList)
      {
        // Duplicates are checked against the list as it grows. Two events with the same TypeId
        // inside eventList therefore keep only the first.
        if (!_eventList.Any((e) => { return e.TypeId.Equals(eventToAdd.TypeId); }))
        {
          _eventList.Add(eventToAdd);
        }
      }
    }
  }
}
