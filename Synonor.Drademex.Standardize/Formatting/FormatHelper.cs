/*
 * Connects configuration and standardize results to the formatting model. GetFormatLayouts reads
 * the global layouts and each configured country's layouts from a Configurator, turning every
 * layout item into a dotted element name. CreateFormatInput names a standardize result's
 * classified lines and atomic components in the same dotted shape, so layout items and input
 * elements line up by name. GetFormatEvents keeps only descriptive events whose numbers map to a
 * format EventType and converts their severity.
 */
namespace Synonor.Drademex.Standardize.Formatting
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Synonor.Drademex.Standardize.Configuration;
    using Synonor.Drademex.Standardize.Model;
    using Synonor.Drademex.Standardize.Standardization;

    public static class FormatHelper
    {
        private const string Dot = ".";
        private const string PremiseAndStreetName = "PremiseAndStreet";
        private const string GlobalConfigurationName = "@GLOBAL@";

        /// <summary>
        /// Event numbers recognised by GetEventType; any other number maps to EventType.None and
        /// GetFormatEvents drops it.
        /// </summary>
        private const uint OutputLinesTruncatedEventId = 73;
        private const uint OutputLinesJoinedEventId = 74;
        private const uint OutputLinesExceedDimensionEventId = 75;
        private const uint OutputLinesIsEmptyEventId = 76;
        private const uint FormattingDataUnderGlobalEventId = 77;

        /// <summary>
        /// Returns the global configuration first, then one configuration per country that has its
        /// own. A null provider throws ArgumentNullException.
        /// </summary>
        public static IList<IFormatConfiguration> GetFormatLayouts(Synonor.Drademex.Standardize.Dal.DalProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            return GetLayoutConfigurations(new Configurator(provider));
        }

        public static IFormatInput CreateFormatInput(IStandardizeResult standardizeResult)
        {
            if (standardizeResult == null)
            {
                throw new ArgumentNullException("standardizeResult");
            }

            var classifications = standardizeResult.ClassifiedLines;
            var components = standardizeResult.AtomicComponents;
            var country = standardizeResult.Country;

            // Without a detected country the input uses the parameterless constructor; otherwise
            // it carries the country's Iso3 code.
            IFormatInput input = (country == null) ? new FormatInput() : new FormatInput(country.Iso3);

            CreateHierachy(classifications.Concat(components), input);

            return input;
        }

        public static IList<IFormatEvent> GetFormatEvents(Synonor.Drademex.Standardize.Dal.DalProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            // A missing event group throws FormatOperationException instead of returning an empty
            // list.
            DescriptiveEventGroup descEvents = provider.DescriptiveEventGroup;
            if (descEvents == null)
            {
                throw new FormatOperationException("Descriptive Event Group is null.");
            }

            var events = new List<IFormatEvent>();
            foreach (KeyValuePair<uint, DescriptiveEvent> descriptiveEvent in descEvents.DescriptiveEvents)
            {
                DescriptiveEvent sdkEvent = descriptiveEvent.Value;

                EventSeverity severity = ConvertServerity(sdkEvent.Severity);
                EventType eventType = GetEventType(sdkEvent.Number);

                if (!EventType.None.Equals(eventType))
                {
                    // we're only interested in formatted event related information
                    IFormatEvent eventItem = new FormatEvent(sdkEvent.Description, eventType, severity);
                    events.Add(eventItem);
                }
            }

            return events;
        }

        /// <summary>
        /// Matches ISO2 or ISO3 codes ignoring case, or the numeric code. It returns null for any
        /// other format or when nothing matches. In the numeric case the text is parsed inside the
        /// predicate, so non-numeric text throws FormatException once the list has an entry, and
        /// "036" parses to 36.
        /// </summary>
        internal static CountryDetail GetCountryByDifferentFormat(string country, CountryInputFormat countryFormat, IContext engineContext)
        {
            switch (countryFormat)
            {
                case CountryInputFormat.Iso2:
                    return engineContext.CountryDetailList.FirstOrDefault(c => c.Iso2.Equals(country, StringComparison.OrdinalIgnoreCase));

                case CountryInputFormat.Iso3:
                    return engineContext.CountryDetailList.FirstOrDefault(c => c.Iso3.Equals(country, StringComparison.OrdinalIgnoreCase));

                case CountryInputFormat.IsoNumericCode:
                    return engineContext.CountryDetailList.FirstOrDefault(c => c.NumericCode.Equals(Int32.Parse(country, CultureInfo.InvariantCulture)));

                default:
                    return null;
            }
        }

        private static EventType GetEventType(uint eventId)
        {
            switch (eventId)
            {
                case OutputLinesTruncatedEventId:
                    return EventType.OutputLinesTruncated;

                case OutputLinesJoinedEventId:
                    return EventType.OutputLinesJoined;

                case OutputLinesExceedDimensionEventId:
                    return EventType.OutputLinesExceedDimension;

                case OutputLinesIsEmptyEventId:
                    return EventType.OutputLinesIsEmpty;

                case FormattingDataUnderGlobalEventId:
                    return EventType.FormattingDataUnderGlobal;

                default:
                    return EventType.None;
            }
        }

        /// <summary>
        /// Turns each distinct name into leaf names of the form base.index plus an optional suffix,
        /// where index counts that name's items in input order. "Locality" with two items gives
        /// Locality.0 and Locality.1. "Street.Type" gives Street.0.Type, the same shape GetNewItem
        /// builds for atomic layout items.
        /// </summary>
        private static void CreateHierachy(IEnumerable<ClassifiedLineItem> classifications, IFormatInput input)
        {
            var names = classifications.Select(item => item.Name).Distinct().ToArray();

            for (int nameIdx = 0; nameIdx < names.Length; nameIdx++)
            {
                string name = names[nameIdx];
                string newName = name;

                string suffix = string.Empty;
                var split = name.Split(new string[] { Dot }, StringSplitOptions.RemoveEmptyEntries);
                if (split.Length > 1)
                {
                    // For "PremiseAndStreet. PremiseLeadingNumber" the section
                    // PremiseLeadingNumber starts at index 18 and ends the name. The suffix is
                    // therefore empty and the leaves are PremiseAndStreet.PremiseLeadingNumber.0
                    // and so on.
                    if (name.StartsWith(PremiseAndStreetName, StringComparison.OrdinalIgnoreCase))
                    {
                        string section = split[1].Trim(); // trim is necessary because the standardize result has the name as "PremiseAndStreet. PremiseLeadingNumber"
                        newName = PremiseAndStreetName + Dot + section;
                        // The suffix is the part of the original name that follows the section.
                        int sectionStart = name.IndexOf(section, name.IndexOf(Dot, StringComparison.Ordinal), StringComparison.Ordinal);
                        suffix = name.Substring(sectionStart + section.Length);
                    }
                    else
                    {
                        newName = split[0].Trim();
                        // The suffix keeps its leading dot because Substring starts at the base's
                        // length.
                        suffix = name.Substring(newName.Length);
                    }
                }

                // Items are matched ignoring case, so idx runs over every item whose name equals
                // this one in any casing.
                var items = classifications.Where(item => item.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).ToArray();

                for (int idx = 0; idx < items.Length; idx++)
                {
                    string leafElementName = newName + Dot + idx.ToString(CultureInfo.InvariantCulture);
                    string appendSuffix = string.IsNullOrEmpty(suffix) ? leafElementName : leafElementName + suffix;
                    input.AddElement(appendSuffix, items[idx].Value);
                }
            }
        }

        private static IList<IFormatConfiguration> GetLayoutConfigurations(Synonor.Drademex.Standardize.Configuration.Configurator configurator)
        {
            var collection = new List<IFormatConfiguration>();

            var globalCfg = CreateGlobalFormatConfiguration(configurator.GlobalConfiguration);
            if (globalCfg != null)
            {
                collection.Add(globalCfg);
            }

            foreach (var countryNode in configurator.CountryBinding.AllCountries)
            {
                string countryName = countryNode.Name;
                // Countries with an empty name or no country-specific configuration get no entry.
                if (!string.IsNullOrEmpty(countryName) && configurator.IsCountryConfigurationAvailable(countryName))
                {
                    var layoutCfg = CreateFormatConfiguration(countryName, configurator);

                    if (layoutCfg != null)
                    {
                        // add layout configuration for each available country
                        collection.Add(layoutCfg);
                    }
                }
            }

            return collection;
        }

        /// <summary>
        /// Uses an empty default layout name when the country has none. Layouts are passed as a
        /// deferred Select, so CreateFormatLayout runs whenever FormatConfiguration enumerates
        /// them.
        /// </summary>
        private static IFormatConfiguration CreateFormatConfiguration(string countryName, Synonor.Drademex.Standardize.Configuration.Configurator configurator)
        {
            var formatLayouts = configurator.GetEffectiveLayoutFormatForCountry(countryName).Select(layout => CreateFormatLayout(layout.Value));
            var defaultLayout = configurator.GetDefaultLayoutFormatForCountry(countryName);

            if (defaultLayout == null)
            {
                return new FormatConfiguration(countryName, string.Empty, formatLayouts);
            }
            else
            {
                return new FormatConfiguration(countryName, defaultLayout.Name, formatLayouts);
            }
        }

        private static IFormatConfiguration CreateGlobalFormatConfiguration(IConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            var layouts = configuration.LayoutFormats.Select(x => CreateFormatLayout(x.Value));
            return new FormatConfiguration(GlobalConfigurationName, configuration.DefaultLayoutName, layouts);
        }

        private static IFormatLayout CreateFormatLayout(LayoutFormat layoutSource)
        {
            // A missing JoinPrecedence becomes 0, and each layout item becomes a dotted element
            // name through GetNewItem.
            var lines = layoutSource.LayoutLines.Select(x => new FormatLayoutLine(x.IsBlank, x.JoinPrecedence.HasValue ? x.JoinPrecedence.Value : 0, x.LayoutItems.Select(y => GetNewItem(y)).ToArray()));
            return new FormatLayout(layoutSource.Name, lines);
        }

        /// <summary>
        /// An atomic item gives Classification.Line.Atomic, such as Street.0.Type, and a
        /// classification item gives Name.Line, such as Locality.1. The atomic test runs first, and
        /// any other item type yields an empty string.
        /// </summary>
        private static string GetNewItem(LayoutItem layoutItem)
        {
            string lineNumber = layoutItem.LineIndex.ToString();

            var atomicItem = layoutItem as LayoutAtomicItem;
            if (atomicItem != null)
            {
                return atomicItem.ClassificationName + Dot + lineNumber + Dot + atomicItem.AtomicComponentName;
            }

            if (layoutItem is LayoutClassificationItem)
            {
                return layoutItem.Name + Dot + lineNumber;
            }

            return string.Empty;
        }

        /// <summary>
        /// Error and Informational map directly; every other severity becomes Warning.
        /// </summary>
        private static EventSeverity ConvertServerity(DescriptiveEventSeverity descriptiveEventSeverity)
        {
            if (descriptiveEventSeverity.Equals(DescriptiveEventSeverity.Error))
            {
                return EventSeverity.Error;
            }
            else if (descriptiveEventSeverity.Equals(DescriptiveEventSeverity.Informational))
            {
                return EventSeverity.Informational;
            }

            return EventSeverity.Warning;
        }
    }
}
