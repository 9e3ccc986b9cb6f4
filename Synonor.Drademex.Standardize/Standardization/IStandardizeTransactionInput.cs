/*
 * Input to one transaction. Lines are added one at a time through AddLine. SetISO3166 records a
 * default country, its probability and a forced flag, which the three read-only properties then
 * report.
 */
using Synonor.Drademex.Standardize.Model;
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Standardization
{
	internal interface IStandardizeTransactionInput
	{
		ReadOnlyCollection<StandardizeInputLine> Lines
		{
			get;
		}

		CountryDetail DefaultCountry
		{
			get;
		}

		int DefaultCountryProbability
		{
			get;
		}

		bool IsDefaultCountryForced
		{
			get;
		}

		StandardizeSessionParameter SessionParameter
		{
			get;
			set;
		}

		void AddLine(StandardizeInputLine inputLine);

		void SetISO3166(CountryDetail defaultCountry, int probability, bool isForce);
	}
}
