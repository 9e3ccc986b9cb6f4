/*
 * Snapshot of what one formatting run needs: event definitions, country configurations, layout
 * nominations, the maximum characters per line (Length) and the maximum number of lines
 * (NumberOfLine). The event and nomination maps are copied into new dictionaries with the default
 * comparer, while the configuration map is kept by reference. The parameterless form gives empty
 * maps and zero limits.
 */
using System.Collections.Generic;
using Synonor.Drademex.Standardize.Formatting.Validators;

namespace Synonor.Drademex.Standardize.Formatting
{
    class FormatResource : IFormatResource
    {
        public FormatResource()
            : this(new Dictionary<int, IFormatEvent>(), new Dictionary<string, IFormatConfiguration>(), new Dictionary<string, string>(), 0, 0)
        { }

        public FormatResource(IDictionary<int, IFormatEvent> eventDefinitions, IDictionary<string, IFormatConfiguration> formatConfigurations, IDictionary<string, string> layoutNominations, int length, int numberOfLine)
        {
            EventDefinitions = new Dictionary<int, IFormatEvent>(eventDefinitions);
            FormatConfigurations = formatConfigurations;
            LayoutNominations = new Dictionary<string, string>(layoutNominations);
            Length = length;
            NumberOfLine = numberOfLine;
        }

        public IDictionary<string, string> LayoutNominations { get; private set; }
        public IDictionary<string, IFormatConfiguration> FormatConfigurations { get; private set; }
        public IDictionary<int, IFormatEvent> EventDefinitions { get; private set; }
        public int NumberOfLine { get; private set; }
        public int Length { get; private set; }
    }
}
