/*
 * Answers questions about normalization and derivation and reads their configured event numbers.
 * Each list comes from a setting string of ';'-separated entries, which RetrieveValues turns into
 * a trimmed read-only collection. The lists live in two nested static classes, so each setting is
 * parsed once, on or before the first use of that class. The public lookups are switch statements
 * over fixed element, token type and atomic component names. IsNormalizable joins several of them
 * to decide whether a classified token may be normalized, and TryNormalizeValue then picks the
 * normalized string for a given NormalizationState.
 */
namespace Synonor.Drademex.Standardize.Normalization
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;

    using Synonor.Drademex.Standardize.Properties;
    using Synonor.Drademex.Standardize.Standardization;

    /// <summary>
    /// Stateless apart from the lazily built static tables below, so any method can be called in
    /// any order without setup.
    /// </summary>
    internal static class NormalizationHelper
    {
        /// <summary>
        /// Holds one read-only list per normalizable context plus the state-to-event table. All
        /// fields are filled by static initializers in textual order. If any setting fails to
        /// parse, the class cannot be initialized and every later access to it throws a
        /// TypeInitializationException.
        /// </summary>
        private static class NormalizationMappings
        {
            /// <summary>
            /// Mapping for BuildingType, SubBuildingType.
            /// </summary>
            public static readonly ReadOnlyCollection<string> BuildingTypeList =
                RetrieveValues(Settings.Default.BuildingMapping);

            /// <summary>
            /// Mapping for Level.
            /// </summary>
            public static readonly ReadOnlyCollection<string> LevelList = RetrieveValues(Settings.Default.LevelMapping);

            /// <summary>
            /// Mapping for StreetType.
            /// </summary>
            public static readonly ReadOnlyCollection<string> StreetTypeList =
                RetrieveValues(Settings.Default.StreetTypeMapping);

            /// <summary>
            /// Mapping for Pre-Directional.
            /// </summary>
            public static readonly ReadOnlyCollection<string> PreDirectionalList =
                RetrieveValues(Settings.Default.PreDirectionalMapping);

            /// <summary>
            /// Mapping for Post-Directional.
            /// </summary>
            public static readonly ReadOnlyCollection<string> PostDirectionalList =
                RetrieveValues(Settings.Default.PostDirectionalMapping);

            /// <summary>
            /// Mapping for Directional.
            /// </summary>
            public static readonly ReadOnlyCollection<string> DirectionalList =
                RetrieveValues(Settings.Default.DirectionalMapping);

            /// <summary>
            /// Mapping for POBox.
            /// </summary>
            public static readonly ReadOnlyCollection<string> POBoxTypeList =
                RetrieveValues(Settings.Default.POBoxTypeMapping);

            /// <summary>
            /// Mapping for Title.
            /// </summary>
            public static readonly ReadOnlyCollection<string> TitleList = RetrieveValues(Settings.Default.TitleMapping);

            /// <summary>
            /// Mapping for Forenames.
            /// </summary>
            public static readonly ReadOnlyCollection<string> ForenameList =
                RetrieveValues(Settings.Default.ForenameMapping);

            /// <summary>
            /// Mapping for SurnamePrefix.
            /// </summary>
            public static readonly ReadOnlyCollection<string> SurnamePrefixList =
                RetrieveValues(Settings.Default.SurnamePrefixMapping);

            /// <summary>
            /// Mapping for Surname.
            /// </summary>
            public static readonly ReadOnlyCollection<string> SurnameList = RetrieveValues(Settings.Default.SurnameMapping);

            /// <summary>
            /// Mapping for SurnameSuffix.
            /// </summary>
            public static readonly ReadOnlyCollection<string> SurnameSuffixList =
                RetrieveValues(Settings.Default.SurnameSuffixMapping);

            /// <summary>
            /// Mapping for Honorifics.
            /// </summary>
            public static readonly ReadOnlyCollection<string> HonorificsList =
                RetrieveValues(Settings.Default.HonorificsMapping);

            /// <summary>
            /// Mapping for Company.
            /// </summary>
            public static readonly ReadOnlyCollection<string> CompanyList = RetrieveValues(Settings.Default.CompanyMapping);

            /// <summary>
            /// Mapping for Position.
            /// </summary>
            public static readonly ReadOnlyCollection<string> PositionList = RetrieveValues(Settings.Default.PositionMapping);

            /// <summary>
            /// Mapping for Division.
            /// </summary>
            public static readonly ReadOnlyCollection<string> DivisionList = RetrieveValues(Settings.Default.DivisionMapping);

            /// <summary>
            /// Mapping for Province.
            /// </summary>
            public static readonly ReadOnlyCollection<string> ProvinceList = RetrieveValues(Settings.Default.ProvinceMapping);

            /// <summary>
            /// Mapping for Locality.
            /// </summary>
            public static readonly ReadOnlyCollection<string> LocalityList = RetrieveValues(Settings.Default.LocalityMapping);

            /// <summary>
            /// Mapping for DependentLocality.
            /// </summary>
            public static readonly ReadOnlyCollection<string> DependentLocalityList =
                RetrieveValues(Settings.Default.DependentLocalityMapping);

            /// <summary>
            /// Mapping for DoubleDependentLocality.
            /// </summary>
            public static readonly ReadOnlyCollection<string> DoubleDependentLocalityList =
                RetrieveValues(Settings.Default.DoubleDependentLocalityMapping);

            /// <summary>
            /// Mapping for Name component.
            /// </summary>
            public static readonly ReadOnlyCollection<string> NameList = RetrieveValues(Settings.Default.NameMapping);

            /// <summary>
            /// Mapping for Premise component.
            /// </summary>
            public static readonly ReadOnlyCollection<string> PremiseList = RetrieveValues(Settings.Default.PremiseMapping);

            /// <summary>
            /// Gets list of supported normalization element types.
            /// </summary>
            public static readonly ReadOnlyCollection<string> SupportedNormalizationElements =
                RetrieveValues(Settings.Default.NormalizeTypes);

            /// <summary>
            /// A map containing norm and derivation event to raise with each normalizable element.
            /// Map is read from settings at the static constructor to ensure that it is initialized only once.
            /// </summary>
            public static Dictionary<string, Dictionary<NormalizationState, int>> NormalizationEventMapping =
                GetNormalizationEventMapping();

            /// <summary>
            /// Builds a two-level table of element, then NormalizationState, then event number.
            /// Each entry has the form element:state:number; for an entry "Title:FULL:12" the
            /// result holds mapping["Title"][FULL] = 12.
            /// </summary>
            private static Dictionary<string, Dictionary<NormalizationState, int>> GetNormalizationEventMapping()
            {
                ReadOnlyCollection<string> allNormalizationEvents =
                    RetrieveValues(Settings.Default.NormalizationEventMapping);
                Dictionary<string, Dictionary<NormalizationState, int>> mapping =
                    new Dictionary<string, Dictionary<NormalizationState, int>>();

                foreach (string normalizationEvents in allNormalizationEvents)
                {
                    // RemoveEmptyEntries means "Title::FULL:12" still yields three parts. An entry
                    // with fewer than three parts throws IndexOutOfRangeException, and a fourth
                    // part is ignored.
                    string[] eventData = normalizationEvents.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                    // Only the element part is trimmed here; the state and number parts are left
                    // to the type converters.
                    string element = eventData[0].Trim();
                    // The state text goes through the enum converter, so it must name or number a
                    // NormalizationState member, otherwise initialization fails.
                    NormalizationState state = ConvertValue<NormalizationState>(eventData[1]);
                    int eventNumber = ConvertValue<int>(eventData[2]);

                    Dictionary<NormalizationState, int> stateToEventMap;
                    // Several entries can share one element; they all add to the same inner
                    // dictionary, which is created the first time the element appears.
                    if (!mapping.TryGetValue(element, out stateToEventMap))
                    {
                        stateToEventMap = new Dictionary<NormalizationState, int>();
                        mapping.Add(element, stateToEventMap);
                    }

                    // If a state is repeated for the same element, the later entry wins instead of
                    // throwing a duplicate-key error.
                    if (!stateToEventMap.ContainsKey(state))
                    {
                        stateToEventMap.Add(state, eventNumber);
                    }
                    else
                    {
                        stateToEventMap[state] = eventNumber;
                    }
                }

                return mapping;
            }
        }

        /// <summary>
        /// Holds the derivation settings: the element-to-event table, a fixed list of event numbers
        /// treated as unsupported, and the gender classification list.
        /// </summary>
        private static class Derivation
        {
            /// <summary>
            /// A map between derivation element and event to raise.
            /// Map is read from settings at the static constructor to ensure that it is initialized only once.
            /// </summary>
            public static Dictionary<string, int> DerivationEventMapping = GetDerivationEventMapping();

            /// <summary>
            /// Gets list of invalid events.
            /// </summary>
            public static readonly ReadOnlyCollection<int> UnsupportedEvents = InitializeUnsupportedEvents();

            /// <summary>
            /// Gets list of parent classifications which are extendable to derivation.
            /// </summary>
            public static readonly ReadOnlyCollection<string> GenderParentClassifications =
                RetrieveValues(Settings.Default.GenderMapping);

            /// <summary>
            /// Parses entries of the form element:number, for example "Gender:7" giving
            /// mapping["Gender"] = 7. An entry without a second part throws
            /// IndexOutOfRangeException during type initialization.
            /// </summary>
            private static Dictionary<string, int> GetDerivationEventMapping()
            {
                ReadOnlyCollection<string> derivationEventsList =
                    RetrieveValues(Settings.Default.DerivationEventMapping);
                Dictionary<string, int> mapping = new Dictionary<string, int>();

                foreach (string derivationEvents in derivationEventsList)
                {
                    string[] eventData = derivationEvents.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                    string element = eventData[0].Trim();
                    int eventNumber = ConvertValue<int>(eventData[1]);

                    // A repeated element keeps the number from its last entry.
                    if (mapping.ContainsKey(element))
                    {
                        mapping[element] = eventNumber;
                    }
                    else
                    {
                        mapping.Add(element, eventNumber);
                    }
                }

                return mapping;
            }

            /// <summary>
            /// This list is fixed in code and does not come from the settings file, unlike every
            /// other table here.
            /// </summary>
            private static ReadOnlyCollection<int> InitializeUnsupportedEvents()
            {
                return new[]
                {
                    50,
                    62,
                    63,
                    64,
                    65,
                    66,
                    79
                }.ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Prefixes of dotted line type names. IsNormalizable strips them off, so
        /// "PremiseAndStreet.MajorStreet.Type" leaves "MajorStreet.Type" for the premise lookup.
        /// </summary>
        private static readonly string NameAtomicHeader = "Name" + ".";
        private static readonly string PremiseAtomicHeader = "PremiseAndStreet" + ".";

        /// <summary>
        /// Gets list of supported normalization element types.
        /// </summary>
        public static ReadOnlyCollection<string> SupportedNormalizationElements
        {
            get
            {
                return NormalizationMappings.SupportedNormalizationElements;
            }
        }

        /// <summary>
        /// Gets list of derivation elements supported.
        /// </summary>
        public static ReadOnlyCollection<string> SupportedGazetteerDerivationElements
        {
            get
            {
                // A new list is built from the dictionary keys on each call, so callers get a
                // snapshot and cannot change the table. Its order follows the dictionary's
                // enumeration order.
                return Derivation.DerivationEventMapping.Keys.ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Gets list of invalid events.
        /// </summary>
        public static ReadOnlyCollection<int> GazetteerDerivationUnsupportedEvents
        {
            get
            {
                return Derivation.UnsupportedEvents;
            }
        }

        /// <summary>
        /// Gets list of parent classifications which are extendable to derivation.
        /// </summary>
        public static ReadOnlyCollection<string> GenderDerivationClassifications
        {
            get
            {
                return Derivation.GenderParentClassifications;
            }
        }

        /// <summary>
        /// Get normalized value for a given state.
        /// </summary>
        /// <param name="operation">Normalization operation.</param>
        /// <param name="value">Value to be normalized.</param>
        /// <param name="normalizedValue">Normalized value.</param>
        /// <returns>True indicating normalization successful, false otherwise.</returns>
        public static bool TryNormalizeValue(
            NormalizationState operation,
            TransformationValue value,
            out string normalizedValue)
        {
            // Only the states below produce a value; any other state gives an empty string
            // and false.
            switch (operation)
            {
                // Each state reads a different field of the stored dictionary entry; FULL shares
                // the StandardSpelling field with StandardSpelling.
                case NormalizationState.PrimaryLanguage:
                    normalizedValue = value.Value.PrimaryLanguage;
                    break;
                case NormalizationState.StandardAbbreviation:
                    normalizedValue = value.Value.StandardAbbreviation;
                    break;
                case NormalizationState.StandardSpelling:
                case NormalizationState.FULL:
                    normalizedValue = value.Value.StandardSpelling;
                    break;
                case NormalizationState.CASE_ADJUSTED_FULL:
                    // The spelling is lowered first because ToTitleCase leaves words that are all
                    // upper case as they are; with this step "NORTH EAST" becomes "North East".
                    normalizedValue = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(value.Value.StandardSpelling.ToLowerInvariant());
                    break;
                default:
                    normalizedValue = string.Empty;
                    break;
            }

            // Success means only that the chosen field held text, so a state whose field is null
            // or empty also gives false.
            return !string.IsNullOrEmpty(normalizedValue);
        }

        /// <summary>
        /// Checks if a atomic component is normalizable.
        /// </summary>
        /// <param name="lineTypeName">Name of classification line type in a transformation output.</param>
        /// <param name="tokenType">Type of token.</param>
        /// <param name="assignedAtomicComponent">Atomic component to which token is assigned</param>
        /// <returns>Indicating whether the component is normalizable.</returns>
        public static bool IsNormalizable(string lineTypeName, string tokenType, string assignedAtomicComponent)
        {
            // Both names are required up front; assignedAtomicComponent is only checked on the
            // plain, undotted path further down.
            if (string.IsNullOrEmpty(lineTypeName))
            {
                throw new ArgumentException(@"Line type name is null or empty.", "lineTypeName");
            }

            if (string.IsNullOrEmpty(tokenType))
            {
                throw new ArgumentException(@"Token type is null or empty.", "tokenType");
            }

            // A dotted line type already names the atomic component. In this branch the decision
            // rests on the line type and token type alone, and assignedAtomicComponent is ignored.
            if (lineTypeName.Contains("."))
            {
                // Prefixes are matched ignoring case. For "Name.Surname" the remainder "Surname"
                // maps to "CommonSurname", so only that token type passes. An unknown component
                // maps to the empty string, which never equals tokenType because tokenType was
                // checked to be non-empty.
                if (lineTypeName.StartsWith(NameAtomicHeader, StringComparison.OrdinalIgnoreCase))
                {
                    return GetNormalizationMappingForName(lineTypeName.Remove(0, NameAtomicHeader.Length))
                        .Equals(tokenType, StringComparison.OrdinalIgnoreCase);
                }

                // A dotted name with any prefix other than the premise one gives false. For
                // "PremiseAndStreet.Building.Type" either "BuildingType" or "FlatType" passes,
                // compared ignoring case.
                return lineTypeName.StartsWith(PremiseAtomicHeader, StringComparison.OrdinalIgnoreCase)
                       && GetNormalizationMappingForPremise(lineTypeName.Remove(0, PremiseAtomicHeader.Length)).Contains(
                           tokenType, StringComparer.OrdinalIgnoreCase);
            }

            // On the plain path there is nothing to check against without an assigned component,
            // so the answer is false rather than an exception.
            if (string.IsNullOrEmpty(assignedAtomicComponent))
            {
                return false;
            }

            ReadOnlyCollection<string> allowedAtomicComponents = null;
            // Unlike the ordinal ignore-case comparisons elsewhere in this method, this switch is
            // case-sensitive, so "name" falls to the default and gives false.
            switch (lineTypeName)
            {
                case "Name":
                    allowedAtomicComponents = NormalizationMappings.NameList;
                    break;
                case "PremiseAndStreet":
                    allowedAtomicComponents = NormalizationMappings.PremiseList;
                    break;
                case "Company":
                    allowedAtomicComponents = NormalizationMappings.CompanyList;
                    break;
                case "Position":
                    allowedAtomicComponents = NormalizationMappings.PositionList;
                    break;
                case "Division":
                    allowedAtomicComponents = NormalizationMappings.DivisionList;
                    break;
                case "Province":
                    allowedAtomicComponents = NormalizationMappings.ProvinceList;
                    break;
                case "Locality":
                    allowedAtomicComponents = NormalizationMappings.LocalityList;
                    break;
                case "DependentLocality":
                    allowedAtomicComponents = NormalizationMappings.DependentLocalityList;
                    break;
                case "DoubleDependentLocality":
                    allowedAtomicComponents = NormalizationMappings.DoubleDependentLocalityList;
                    break;
                default:
                    return false;
            }

            // Both the line type's list and the token type's list must agree; see
            // ValidateClassificationNormalizable for the two checks.
            return ValidateClassificationNormalizable(
                allowedAtomicComponents,
                tokenType,
                assignedAtomicComponent);
        }

        /// <summary>
        /// Validates if a token is normalizable for a given normalization context.
        /// </summary>
        /// <param name="normalizationElement">Normalization element.</param>
        /// <param name="tokenType">Type of token.</param>
        /// <returns>Indicating whether the normalization context is supported.</returns>
        public static bool IsNormalizable(string normalizationElement, string tokenType)
        {
            // Null or empty input throws here, while an unknown element just gives false through
            // the empty context list.
            if (string.IsNullOrEmpty(normalizationElement))
            {
                throw new ArgumentException(@"Normalization element is null or empty.", "normalizationElement");
            }

            if (string.IsNullOrEmpty(tokenType))
            {
                throw new ArgumentException(@"Token type is null or empty.", "tokenType");
            }

            // The element lookup is case-sensitive; the token type is then compared ignoring case.
            // For element "Surname" only token type "CommonSurname" passes.
            return GetTokenTypeContextForElement(normalizationElement)
                .Contains(tokenType, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Get mapping for given normalization element.
        /// </summary>
        /// <param name="element">Element.</param>
        /// <returns>Mapping for the element as configured in the settings file.</returns>
        public static ReadOnlyCollection<string> GetAtomicContextForElement(string element)
        {
            // Maps an element name to its configured list. BuildingType and FlatType share one
            // list, and an unknown element gets a new empty list rather than null, so callers can
            // call Contains directly.
            switch (element)
            {
                case "Pre-Directional":
                    return NormalizationMappings.PreDirectionalList;
                case "Post-Directional":
                    return NormalizationMappings.PostDirectionalList;
                case "StreetType":
                    return NormalizationMappings.StreetTypeList;
                case "BuildingType":
                case "FlatType":
                    return NormalizationMappings.BuildingTypeList;
                case "Level":
                    return NormalizationMappings.LevelList;
                case "POBoxType":
                    return NormalizationMappings.POBoxTypeList;
                case "Title":
                    return NormalizationMappings.TitleList;
                case "Forenames":
                    return NormalizationMappings.ForenameList;
                case "SurnamePrefix":
                    return NormalizationMappings.SurnamePrefixList;
                case "Surname":
                    return NormalizationMappings.SurnameList;
                case "SurnameSuffix":
                    return NormalizationMappings.SurnameSuffixList;
                case "Honorifics":
                    return NormalizationMappings.HonorificsList;
                case "Company":
                    return NormalizationMappings.CompanyList;
                case "Position":
                    return NormalizationMappings.PositionList;
                case "Division":
                    return NormalizationMappings.DivisionList;
                case "Province":
                    return NormalizationMappings.ProvinceList;
                case "Locality":
                    return NormalizationMappings.LocalityList;
                case "DependentLocality":
                    return NormalizationMappings.DependentLocalityList;
                case "DoubleDependentLocality":
                    return NormalizationMappings.DoubleDependentLocalityList;
                default:
                    return new List<string>().AsReadOnly();
            }
        }

        /// <summary>
        /// Get token type context for configured element.
        /// </summary>
        /// <param name="element">Element.</param>
        /// <returns>Token types applicable to the element.</returns>
        public static ReadOnlyCollection<string> GetTokenTypeContextForElement(string element)
        {
            // Most elements are their own token type. The three exceptions are the two directional
            // elements, which share "Directional", "Forenames", which becomes "Forename", and
            // "Surname", which becomes "CommonSurname".
            switch (element)
            {
                case "Pre-Directional":
                case "Post-Directional":
                    return new List<string>() { "Directional" }.AsReadOnly();
                case "Forenames":
                    return new List<string>() { "Forename" }.AsReadOnly();
                case "Surname":
                    return new List<string>() { "CommonSurname" }.AsReadOnly();
                case "StreetType":
                case "BuildingType":
                case "FlatType":
                case "Level":
                case "POBoxType":
                case "Title":
                case "SurnamePrefix":
                case "SurnameSuffix":
                case "Honorifics":
                case "Company":
                case "Position":
                case "Division":
                case "Province":
                case "Locality":
                case "DependentLocality":
                case "DoubleDependentLocality":
                    // A single-item list holding the element name itself, so a match against it is
                    // effectively an equality test that ignores case.
                    return new List<string>() { element }.AsReadOnly();
                default:
                    return new List<string>().AsReadOnly();
            }
        }

        /// <summary>
        /// Gets mapping for a given TokenType.
        /// </summary>
        /// <param name="tokenType">Token Type.</param>
        /// <returns>Mapping for the token type as configured in the settings file.</returns>
        public static ReadOnlyCollection<string> GetAtomicContextForTokenType(string tokenType)
        {
            // Keyed by token type, not element: "Directional" uses DirectionalList instead of the
            // pre- or post-directional lists, and "Forename" and "CommonSurname" stand in for the
            // element names.
            switch (tokenType)
            {
                case "BuildingType":
                case "FlatType":
                    return NormalizationMappings.BuildingTypeList;
                case "Level":
                    return NormalizationMappings.LevelList;
                case "StreetType":
                    return NormalizationMappings.StreetTypeList;
                case "Directional":
                    return NormalizationMappings.DirectionalList;
                case "POBoxType":
                    return NormalizationMappings.POBoxTypeList;
                case "Title":
                    return NormalizationMappings.TitleList;
                case "Forename":
                    return NormalizationMappings.ForenameList;
                case "SurnamePrefix":
                    return NormalizationMappings.SurnamePrefixList;
                case "CommonSurname":
                    return NormalizationMappings.SurnameList;
                case "SurnameSuffix":
                    return NormalizationMappings.SurnameSuffixList;
                case "Honorifics":
                    return NormalizationMappings.HonorificsList;
                case "Company":
                    return NormalizationMappings.CompanyList;
                case "Position":
                    return NormalizationMappings.PositionList;
                case "Division":
                    return NormalizationMappings.DivisionList;
                case "Province":
                    return NormalizationMappings.ProvinceList;
                case "Locality":
                    return NormalizationMappings.LocalityList;
                case "DependentLocality":
                    return NormalizationMappings.DependentLocalityList;
                case "DoubleDependentLocality":
                    return NormalizationMappings.DoubleDependentLocalityList;
                default:
                    return new List<string>().AsReadOnly();
            }
        }

        /// <summary>
        /// Gest classification context for configured element.
        /// </summary>
        /// <param name="element">Element.</param>
        /// <returns>Atomic Component Name for the configured element.</returns>
        public static string GetClassificationContextForElement(string element)
        {
            // Gives the line type name under which an element is classified. Premise and street
            // elements go to "PremiseAndStreet", name parts to "Name", and the rest to themselves,
            // which are the plain names that IsNormalizable's switch accepts.
            switch (element)
            {
                case "Pre-Directional":
                case "Post-Directional":
                case "StreetType":
                case "BuildingType":
                case "FlatType":
                case "Level":
                case "POBoxType":
                    return "PremiseAndStreet";
                case "Title":
                case "Forenames":
                case "SurnamePrefix":
                case "Surname":
                case "SurnameSuffix":
                case "Honorifics":
                    return "Name";
                case "Company":
                case "Position":
                case "Division":
                case "Province":
                case "Locality":
                case "DependentLocality":
                case "DoubleDependentLocality":
                    return element;
                default:
                    // An unknown element gives an empty string and not null.
                    return string.Empty;
            }
        }

        /// <summary>
        /// Validates if input element is supported for normalization.
        /// </summary>
        /// <param name="element">Normalization element.</param>
        /// <returns>Flag indicating if element if supported or not.</returns>
        public static bool IsSupportedElement(string element)
        {
            // Membership is tested ignoring case, even though the switch-based lookups in this
            // class are case-sensitive.
            return NormalizationMappings.SupportedNormalizationElements.Contains(element, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Get event number for the input normalization state and element which we should raise with transformation output.
        /// </summary>
        /// <param name="element">Normalization element.</param>
        /// <param name="operation">Normalization operation.</param>
        /// <param name="eventToRaise">Event number.</param>
        /// <returns>Flag indicating whether an event should be raised for this operation.</returns>
        public static bool ShouldRaiseNormalizationEvent(
            string element,
            NormalizationState operation,
            out int eventToRaise)
        {
            // The out value is set before any return, so callers get 0 when the element is
            // missing.
            eventToRaise = 0;
            Dictionary<NormalizationState, int> normalizationStateMapping;
            // The outer dictionary uses the default comparer, so the element must match the
            // configured name exactly, including case.
            if (!NormalizationMappings.NormalizationEventMapping.TryGetValue(
                element,
                out normalizationStateMapping))
            {
                return false;
            }

            // When the element is known but the state is not, TryGetValue sets eventToRaise to 0
            // and the method returns false.
            return normalizationStateMapping.TryGetValue(operation, out eventToRaise);
        }

        /// <summary>
        /// Gets gazetteer derivation event type.
        /// </summary>
        /// <param name="element">Gazetteer derivation element.</param>
        /// <returns>Event type.</returns>
        public static int GetDerivationEvent(string element)
        {
            // TryGetValue sets 0 for an unknown element, so a missing element and one configured
            // with event 0 both return 0.
            int eventType = 0;
            Derivation.DerivationEventMapping.TryGetValue(element, out eventType);

            return eventType;
        }

        /// <summary>
        /// Turns a name component (the text after "Name.") into the single token type allowed for
        /// it; the mapping matches GetTokenTypeContextForElement for those elements.
        /// </summary>
        private static string GetNormalizationMappingForName(string atomicComponent)
        {
            switch (atomicComponent)
            {
                case "Title":
                case "SurnamePrefix":
                case "SurnameSuffix":
                case "Honorifics":
                    return atomicComponent;
                case "Forenames":
                    return "Forename";
                case "Surname":
                    return "CommonSurname";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Turns a premise component path (the text after "PremiseAndStreet.") into the token types
        /// allowed for it. Building and sub-building types accept either building or flat types,
        /// and an unknown path gives an empty list, so nothing matches.
        /// </summary>
        private static List<string> GetNormalizationMappingForPremise(string atomicComponent)
        {
            switch (atomicComponent)
            {
                case "SubBuilding.Type":
                case "Building.Type":
                    return new List<string>() { "BuildingType", "FlatType" };
                case "Building.Description":
                case "SubBuilding.Description":
                    return new List<string>() { "Level" };
                case "MajorStreet.Type":
                case "MinorStreet.Type":
                    return new List<string>() { "StreetType" };
                case "MinorStreet.Pre-Directional":
                case "MinorStreet.Post-Directional":
                case "MajorStreet.Pre-Directional":
                case "MajorStreet.Post-Directional":
                    return new List<string> { "Directional" };
                case "POBox.Description":
                    return new List<string>() { "POBoxType" };
                default:
                    return new List<string>();
            }
        }

        private static bool ValidateClassificationNormalizable(
            ReadOnlyCollection<string> allowedAtomicComponents,
            string tokenType,
            string assignedAtomicComponent)
        {
            // First, the line type's configured list must contain the token type. Second, the
            // token type's list must contain the assigned component. For line type "Name", token
            // type "Title" and component "Title", NameList must hold "Title" and TitleList must
            // hold "Title". For "Company", both checks run against CompanyList.
            return allowedAtomicComponents.Contains(tokenType, StringComparer.OrdinalIgnoreCase)
                   && GetAtomicContextForTokenType(tokenType).Contains(
                       assignedAtomicComponent,
                       StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A helper to convert string value to the generic type that is specified as the argument.
        /// </summary>
        /// <typeparam name="T">The type of value</typeparam>
        /// <param name="value">The string value to be converted</param>
        /// <returns>The converted value</returns>
        private static T ConvertValue<T>(string value)
        {
            // Uses the TypeDescriptor converter for T, which is the enum converter for
            // NormalizationState and the integer converter for int. Text it cannot convert makes
            // the converter throw, and that surfaces during static initialization.
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(value);
        }

        /// <summary>
        /// Retrieves values present in settings.
        /// </summary>
        /// <param name="value">The string value to be converted</param>
        /// <returns>Read only collection of string.</returns>
        private static ReadOnlyCollection<string> RetrieveValues(string value)
        {
            // A null setting becomes an empty list. Entries are split on ';', empty pieces are
            // dropped, and each piece is trimmed, so " A; B;;C " gives A, B, C. A piece of only
            // spaces survives the split and becomes an empty string after trimming, so "A; ;B"
            // gives A, "", B.
            return ((value ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.Trim())).ToList()
                .AsReadOnly();
        }
    }
}
