/*
 * Import contract with a separate validation pass that returns CSV validation results.
 */
using System.Collections.Generic;

namespace Synonor.Drademex.Standardize.Model
{
	internal interface IImporter
	{
		IEnumerable<CsvValidationResult> Validate(ImportOptions importOptions);
		void Import(ImportOptions importOptions);
	}
}
