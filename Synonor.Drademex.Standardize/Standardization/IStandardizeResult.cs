/*
 * The outcome of one standardization: classified lines, atomic components, events and a settable
 * country. GetItem looks up atomic components by name and GetLine looks up lines by classification
 * name. Each returns a collection that can hold several matches. Normalize and
 * DeriveGazetteerBestFit each work on every element or on one named element.
 */
using Synonor.Drademex.Standardize.Model;
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Standardization
{
	public interface IStandardizeResult
	{
		ReadOnlyCollection<ClassifiedLineItem> ClassifiedLines
		{
			get;
		}

		ReadOnlyCollection<ClassifiedLineItem> AtomicComponents
		{
			get;
		}

		CountryDetail Country
		{
			get;
			set;
		}

		ReadOnlyCollection<StandardizeEvent> EventList
		{
			get;
		}

		ReadOnlyCollection<ClassifiedLineItem> GetItem(string atomicName);

		ReadOnlyCollection<ClassifiedLineItem> GetLine(string classificationName);

		/// <summary>
		/// The params overload accepts any number of operations, including none.
		/// </summary>
		void Normalize(string normalizationElement, params NormalizationOperation[] normalizationOperations);

		/// <summary>
		/// Brings one element to the given state.
		/// </summary>
		void Normalize(string normalizationElement, NormalizationState normalizationState);

		void DeriveGazetteerBestFit();

		void DeriveGazetteerBestFit(string gazetteerElement);
	}
}
