/*
 * Lists four default XSLT report choices, from pattern analysis to country sampling.
 */
using log4net;

namespace Synonor.Drademex.Standardize.Report
{
	public enum DefaultXslt
	{
		PatternAnalysis,
		EventSampling,
		FormatEventSampling,
		FormatCountrySampling
	}
}
