using System;
using System.Collections.Generic;
using System.Linq;
using Synonor.Drademex.Standardize.Standardization;
using Synonor.Drademex.Standardize.Model;

namespace Synonor.Drademex.Standardize.Normalization
{
	// Using the factory method to create object.
	// (Ref. http://www.gofpatterns.com/creational-design-patterns/static-factory.php)
	// (Ref. https://msdn.microsoft.com/en-us/library/ms182161(v=vs.100).aspx)
	internal class NormalizeResolver : NormalizationProperty
	{
		/// <summary>
		/// Only reached after IsNormalizeExists, so the first lookup in UpdateNormalizationInfo
		/// finds a match.
		/// </summary>
		private NormalizeResolver(string value, IEnumerable<NormalizationProperty> lookup)
		{
			Value = value;
			UpdateNormalizationInfo(lookup);
		}

		public static bool IsNormalizeExists(string value, IEnumerable<NormalizationProperty> lookup)
		{
			if (String.IsNullOrEmpty(value))
			{
				throw new ArgumentNullException("value");
			}
			if (lookup == null)
			{
				throw new ArgumentNullException("lookup");
			}

			// Matching ignores case, e.g. "Avenue" matches a lookup value "AVENUE".
			return lookup.Any(x => x.Value.Equals(value, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Returns null rather than throwing when the value has no entry in the lookup.
		/// </summary>
		public static NormalizationProperty TryCreateNormalizeProperty(string value, IEnumerable<NormalizationProperty> lookup)
		{
			if (String.IsNullOrEmpty(value))
			{
				throw new ArgumentNullException("value");
			}
			if (lookup == null)
			{
				throw new ArgumentNullException("lookup");
			}

			if (IsNormalizeExists(value, lookup))
			{
				return new NormalizeResolver(value, lookup);
			}

			return null;
		}

		/// <summary>
		/// Gazetteer values are already standard, so the value itself serves as spelling and search
		/// key; an empty value gives null.
		/// </summary>
		public static NormalizationProperty TryCreateNormalizeProperty(GazetteerLookup gazetteerLookup)
		{
			if (gazetteerLookup == null)
			{
				throw new ArgumentNullException("gazetteerLookup");
			}

			if (string.IsNullOrEmpty(gazetteerLookup.Value))
			{
				return null;
			}

			// Set the values on which to search 
			return new NormalizationProperty()
			{
				Value = gazetteerLookup.Value,
				StandardSpelling = gazetteerLookup.Value,
				StandardAbbreviation = gazetteerLookup.StandardAbbreviation,
				LookupStandardSpelling = gazetteerLookup.Value
			};
		}

		/// <summary>
		/// Only fills gaps; values already present on the token are not overwritten.
		/// </summary>
		public static void UpdateNormalizationProperty(Token token, SortedResource<TokenLookup> resources)
		{
			// Return if Primary Language and Standard Abbreviation values are present
			if (IsResolveNotRequired(token.NormalizationProperty))
			{
				return;
			}

			// Retrieve the value from the ProNorm table which is stored as the key value in the ProNorm lookup file
			// ProNorm lookup file is sorted into a dictionary where standard is the key and Standard Abbr/PrimaryLanguage is the value
			var tokenLookup = resources.GetResourceWithValue(token.NormalizationProperty.LookupStandardSpelling).FirstOrDefault(x => x.Value.Equals(token.NormalizationProperty.LookupStandardSpelling, StringComparison.OrdinalIgnoreCase));

			if (tokenLookup != null)
			{
				// Change the value
				UpdateTokenProperty(token, tokenLookup);
			}
		}

		public static void UpdateNormalizationProperty(Token token, IEnumerable<TokenLookup> tokenLookups)
		{
			// Return if Primary Language and Standard Abbreviation values are present
			if (IsResolveNotRequired(token.NormalizationProperty))
			{
				return;
			}

			// Case-insensitive comparison through StringComparison.OrdinalIgnoreCase
			var standard = token.NormalizationProperty.LookupStandardSpelling;
			// A null LookupStandardSpelling with a non-empty StandardSpelling would throw here.
			var tokenLookup = tokenLookups.FirstOrDefault(x => standard.Equals(x.Value, StringComparison.OrdinalIgnoreCase));

			if (tokenLookup != null)
			{
				UpdateTokenProperty(token, tokenLookup);
			}
		}

		// If StandardAbbreviation or PrimaryLanguage are mutually exclusive; that is, a language will never have a standard abbreviation set, and we want to take advantage of this observation by adding a new method
		private static bool IsResolveNotRequired(NormalizationProperty normalizationProperty)
		{
			// No resolve is required when both PrimaryLanguage and StandardAbbreviation have a value, or when there is no StandardSpelling to resolve from.
			return !String.IsNullOrEmpty(normalizationProperty.PrimaryLanguage) && !String.IsNullOrEmpty(normalizationProperty.StandardAbbreviation) || String.IsNullOrEmpty(normalizationProperty.StandardSpelling);
		}

		private static void UpdateTokenProperty(Token token, TokenLookup normalizeInfo)
		{
			// Found; update the standard abbreviation if required
			if (!String.IsNullOrEmpty(normalizeInfo.StandardAbbreviation) && String.IsNullOrEmpty(token.NormalizationProperty.StandardAbbreviation))
			{
				// The cleaned forms are stored, not the raw lookup fields that were tested.
				token.NormalizationProperty.StandardAbbreviation = normalizeInfo.CleanedStandardAbbreviation;
			}

			// Found; update the primary language if required
			if (!String.IsNullOrEmpty(normalizeInfo.PrimaryLanguage) && String.IsNullOrEmpty(token.NormalizationProperty.PrimaryLanguage))
			{
				token.NormalizationProperty.PrimaryLanguage = normalizeInfo.CleanedPrimaryLanguage;
			}
		}

		private void UpdateNormalizationInfo(IEnumerable<NormalizationProperty> lookup)
		{
			// The first case-insensitive match wins when the lookup holds duplicate values.
			NormalizationProperty normalizeInfo = lookup.FirstOrDefault(x => x.Value.Equals(this.Value, StringComparison.OrdinalIgnoreCase));
			if (normalizeInfo == null)
			{
				return;
			}
			
			// Bless the lookup value here
			LookupStandardSpelling = normalizeInfo.LookupStandardSpelling;

			// Declare Standard Spelling for chain lookup object and add further attributes
			StandardSpelling = normalizeInfo.StandardSpelling;
			PrimaryLanguage = normalizeInfo.PrimaryLanguage;
			StandardAbbreviation = normalizeInfo.StandardAbbreviation;

			// Return
			if (IsResolveNotRequired(normalizeInfo))
			{
				return;
			}

			// Resolve standard spelling to get standard abbreviation or primary language
			var chainLookUp = lookup.FirstOrDefault(x => x.Value.Equals(this.StandardSpelling, StringComparison.OrdinalIgnoreCase));

			if (chainLookUp == null)
			{
				return;
			}

			// Update normalization info
			bool standardAbbreviationIsMissing = !string.IsNullOrEmpty(chainLookUp.StandardAbbreviation) && string.IsNullOrEmpty(this.StandardAbbreviation);
			// Existing values from the first entry take precedence over the chained entry.
			if (standardAbbreviationIsMissing)
			{
				this.StandardAbbreviation = chainLookUp.StandardAbbreviation;
			}

			if (!string.IsNullOrEmpty(chainLookUp.PrimaryLanguage) && string.IsNullOrEmpty(this.PrimaryLanguage))
			{
				this.PrimaryLanguage = chainLookUp.PrimaryLanguage;
			}
		}
	}
}
