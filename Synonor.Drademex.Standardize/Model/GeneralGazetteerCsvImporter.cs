/*
 * Merges gazetteer rows from a CSV reader into stored gazetteer data for one configuration, at
 * four levels: province, locality, dependent locality and double dependent locality. Validate must
 * run first: it reads the rows and keeps them, and Import then uses them. Import loads any stored
 * lookups, empties them in overwrite mode, and walks each linked tree top-down. At each level a
 * node is matched to an entry under the same parent, or a new entry is created. The four flat
 * lists, linked by ParentId, are then saved back. Rows under orphan provinces are attached to a
 * matching locality or to a new province built from the locality.
 */
using Synonor.Drademex.Standardize.Dal;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// The csv importer for gazetteer data
    /// </summary>
    internal class GeneralGazetteerCsvImporter : IImporter
    {
        /// <summary>
        /// These keys name the four lists both when loading and when saving, so stored data must
        /// use the same keys.
        /// </summary>
        private readonly string _localityKey = string.Concat("Locality", "_GazetteerResource");
        private readonly string _provinceKey = string.Concat("Province", "_GazetteerResource");
        private readonly string _dependentLocalityKey = string.Concat("DependentLocality", "_GazetteerResource");
        private readonly string _doubleDependentLocalityKey = string.Concat("DoubleDependentLocality", "_GazetteerResource");

        /// <summary>
        /// Each list is flat; the hierarchy lives in ParentId, which holds the Id of an entry in
        /// the list one level up (locality to province, and so on).
        /// </summary>
        private List<GazetteerLookup> _provinceLookups = new List<GazetteerLookup>();
        private List<GazetteerLookup> _localityLookups = new List<GazetteerLookup>();
        private List<GazetteerLookup> _dependentLocalityLookups = new List<GazetteerLookup>();
        private List<GazetteerLookup> _doubleDependentLocalityLookups = new List<GazetteerLookup>();

        private DalProvider _provider;
        private BaseCsvReader<LinkedGazetteerLookup> _reader;
        private Dictionary<string, IEnumerable<LinkedGazetteerLookup>> _readData;
        /// <summary>
        /// When both flags are false, the AddOrUpdate methods skip the search and always create a
        /// new entry. _hasExisting is set only when stored data loads, and _isOrphanData once any
        /// orphan province is seen.
        /// </summary>
        private bool _hasExisting = false;
        private bool _isOrphanData = false;
        /// <summary>
        /// Replaced by the reader's out parameter in Validate; Import checks it to decide whether
        /// to proceed.
        /// </summary>
        private List<CsvValidationResult> _validationResult;

        public GeneralGazetteerCsvImporter(DalProvider provider, BaseCsvReader<LinkedGazetteerLookup> reader)
        {
            _provider = provider;
            _reader = reader;
            _validationResult = new List<CsvValidationResult>();
        }

        public IEnumerable<CsvValidationResult> Validate(ImportOptions importOptions)
        {
            // The read data is cached here because Import takes no data of its own.
            this._readData = this._reader.ReadAll(importOptions, out _validationResult);
            return this._validationResult;
        }

        public void Import(ImportOptions importOptions)
        {
            // A result without a row number applies to the whole file rather than one row, so
            // Import stops without loading or saving anything. Results tied to rows do not block
            // the import.
            if (this._validationResult.Where(x => !x.RowNumber.HasValue).Any())
            {
                return;
            }
            // The options must be CsvImportOptions, since ConfigurationName and WriteMode are read
            // from them.
            var options = importOptions as CsvImportOptions;
            // Loading comes before clearing so that in overwrite mode the lists end up empty and
            // _hasExisting false. The saved data then holds only this file's rows.
            this.LoadExisiting(options.ConfigurationName);
            if (options.WriteMode == CsvImportMode.Overwrite)
            {
                this.ClearExisting();
            }
            this.AddGazetteerLookup(this._readData);
            this.SaveGazetteerLookup(importOptions);
        }

        private static GazetteerLookup CreateLookup(LinkedGazetteerLookup node)
        {
            return CreateLookup(node, true);
        }

        /// <summary>
        /// Every created entry gets a fresh Guid, so children must be linked to the returned
        /// instance. With withAliases false, only the name and postcodes are copied.
        /// </summary>
        private static GazetteerLookup CreateLookup(LinkedGazetteerLookup node, bool withAliases)
        {
            GazetteerLookup result = new GazetteerLookup
            {
                Id = Guid.NewGuid(),
                Value = node.Name,
            };
            if (withAliases)
            {
                result.AddAliases(node.Aliases);
                result.StandardAbbreviation = node.StandardAbbreviation;
            }
            result.AddPostcodes(node.ConsolidatedPostcode);
            return result;
        }

        private static void IncrementalUpdate(LinkedGazetteerLookup node, GazetteerLookup existing)
        {
            IncrementalUpdate(node, existing, true);
        }

        /// <summary>
        /// Postcodes and aliases are added only if not already present, so repeated imports do not
        /// duplicate them. The standard abbreviation is replaced by the node's value.
        /// </summary>
        private static void IncrementalUpdate(LinkedGazetteerLookup node, GazetteerLookup existing, bool updateAliases)
        {
            foreach (var postcode in node.ConsolidatedPostcode)
            {
                if (!existing.Postcodes.Contains(postcode))
                {
                    existing.AddPostcode(postcode);
                }
            }

            if (updateAliases)
            {
                existing.StandardAbbreviation = node.StandardAbbreviation;

                foreach (var alias in node.Aliases)
                {
                    if (!existing.Aliases.Contains(alias))
                    {
                        existing.AddAlias(alias);
                    }
                }
            }
        }

        private void ClearExisting()
        {
            this._provinceLookups.Clear();
            this._localityLookups.Clear();
            this._dependentLocalityLookups.Clear();
            this._doubleDependentLocalityLookups.Clear();
            this._hasExisting = false;
        }

        /// <summary>
        /// A node needs at least one consolidated postcode; one without any is skipped together
        /// with its whole subtree. For example, a locality with no postcodes drops all its
        /// dependent localities, even those that have postcodes.
        /// </summary>
        private void AddGazetteerLookup(Dictionary<string, IEnumerable<LinkedGazetteerLookup>> dataSource)
        {
            foreach (var kvp in dataSource)
            {
                var linkedGazetteerLookups = kvp.Value;

                foreach (var province in linkedGazetteerLookups.Where(g => !g.IsOrphanage))
                {
                    if (province.ConsolidatedPostcode.Count() >= 1)
                    {
                        var provicenLookup = this.AddOrUpdateProvince(province);
                        foreach (var locality in province.Childrens)
                        {
                            if (locality.Value.ConsolidatedPostcode.Count() >= 1)
                            {
                                var localityLookup = this.AddOrUpdateLocality(locality.Value, provicenLookup);

                                foreach (var dependentLocality in locality.Value.Childrens)
                                {
                                    if (dependentLocality.Value.ConsolidatedPostcode.Count() >= 1)
                                    {
                                        var appendDependLocalityLookup = this.AddOrUpdateDependentLocality(dependentLocality.Value, localityLookup);

                                        foreach (var subDependentLocality in dependentLocality.Value.Childrens)
                                        {
                                            if (subDependentLocality.Value.ConsolidatedPostcode.Count() >= 1)
                                            {
                                                this.AddOrUpdateDoubleDependentLocality(subDependentLocality.Value, appendDependLocalityLookup);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Orphans of each key are handled after that key's regular tree, so their locality
                // search also sees localities just added from it.
                ProcessOrphanageData(linkedGazetteerLookups);
            }
        }

        private void ProcessOrphanageData(IEnumerable<LinkedGazetteerLookup> linkedGazetteerLookups)
        {
            foreach (var orphanProvince in linkedGazetteerLookups.Where(g => g.IsOrphanage))
            {
                // The flag stays set for the rest of the import, so later AddOrUpdate calls search
                // for existing entries even when nothing was loaded.
                this._isOrphanData = true;
                foreach (var orphanLocality in orphanProvince.Childrens.Values)
                {
                    GazetteerLookup localityLookup;
                    // The locality is matched by name alone, case-insensitively, across all
                    // provinces. If two provinces each have a locality named the same, the count
                    // is 2, and the orphan is handled as not found.
                    if (this.TryFindUniqueLocality(orphanLocality, out localityLookup))
                    {
                        // Append to exist locality
                        IncrementalUpdate(orphanLocality, localityLookup);
                        // A locality's ParentId must match a province in the list; First throws if
                        // none does.
                        var province = this._provinceLookups
                                        .First(p => p.Id.Equals(localityLookup.ParentId));
                        // The orphan's postcodes are also added to the parent province, so the
                        // province covers the postcodes of its new locality.
                        foreach (var postcode in orphanLocality.ConsolidatedPostcode)
                        {
                            if (!province.Postcodes.Contains(postcode))
                            {
                                province.AddPostcode(postcode);
                            }
                        }
                    }
                    else
                    {
                        // Create default province and locality
                        if (orphanLocality.ConsolidatedPostcode.Any())
                        {
                            // The province is created or found from the locality node itself, so
                            // it takes the locality's name and postcodes but no aliases or
                            // abbreviation. If a province of that name exists, the postcodes are
                            // merged into it.
                            var provicenLookup = this.AddOrUpdateProvince(orphanLocality, false);
                            // The locality is added directly rather than through
                            // AddOrUpdateLocality, so no match under that province is looked for
                            // first.
                            var loc = CreateLookup(orphanLocality);
                            loc.ParentId = provicenLookup.Id;
                            this._localityLookups.Add(loc);
                            localityLookup = loc;
                        }
                    }

                    // localityLookup stays null when no unique locality was found and the orphan
                    // has no postcodes; its children are then dropped.
                    if (localityLookup != null)
                    {
                        foreach (var dependentLocality in orphanLocality.Childrens)
                        {
                            if (dependentLocality.Value.ConsolidatedPostcode.Count() >= 1)
                            {
                                var appendDependLocalityLookup = this.AddOrUpdateDependentLocality(dependentLocality.Value, localityLookup);

                                foreach (var subDependentLocality in dependentLocality.Value.Childrens)
                                {
                                    if (subDependentLocality.Value.ConsolidatedPostcode.Count() >= 1)
                                    {
                                        this.AddOrUpdateDoubleDependentLocality(subDependentLocality.Value, appendDependLocalityLookup);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Load exist gazetteer data.
        /// </summary>
        /// <param name="countryName">Country name</param>
        private void LoadExisiting(string countryName)
        {
            // A DeserializationException is treated as no stored data, so the import starts from
            // empty lists. Any other exception propagates.
            IDictionary<string, IEnumerable<GazetteerLookup>> data = null;
            try
            {
                data = this._provider.LoadGazetteerLookupsForCountry(countryName);
            }
            catch (Dal.Serializer.DeserializationException)
            {
                // default
            }
            finally
            {
                // Stored data must contain all four keys; the dictionary indexer throws if one is
                // missing.
                if (data != null)
                {
                    this._hasExisting = true;
                    this._provinceLookups = data[_provinceKey].ToList();
                    this._localityLookups = data[_localityKey].ToList();
                    this._dependentLocalityLookups = data[_dependentLocalityKey].ToList();
                    this._doubleDependentLocalityLookups = data[_doubleDependentLocalityKey].ToList();
                }
            }
        }

        private bool TryFindUniqueLocality(LinkedGazetteerLookup orphanLocality, out GazetteerLookup localityLookup)
        {
            // The search covers every locality under any province, unlike TryFindLocality, which
            // also requires the same parent.
            var localityLookups = this._localityLookups.Where(l => l.Value.Equals(orphanLocality.Name, StringComparison.OrdinalIgnoreCase));
            if (localityLookups.Count() == 1)
            {
                localityLookup = localityLookups.First();
                return true;
            }

            localityLookup = null;
            return false;
        }

        private void SaveGazetteerLookup(ImportOptions importOptions)
        {
            var options = importOptions as CsvImportOptions;
            Dictionary<string, IEnumerable<GazetteerLookup>> data = new Dictionary<string, IEnumerable<GazetteerLookup>>();
            data.Add(this._provinceKey, this._provinceLookups);
            data.Add(this._localityKey, this._localityLookups);
            data.Add(this._dependentLocalityKey, this._dependentLocalityLookups);
            data.Add(this._doubleDependentLocalityKey, this._doubleDependentLocalityLookups);

            // This replaces whatever is stored for the configuration with the four current lists,
            // including entries loaded and left untouched.
            this._provider.SaveGazetteerLookupsForCountry(options.ConfigurationName, data);
        }

        private GazetteerLookup AddOrUpdateProvince(LinkedGazetteerLookup node)
        {
            return this.AddOrUpdateProvince(node, true);
        }

        /// <summary>
        /// Add or Update existing Province ingore the name case.
        /// </summary>
        /// <param name="node">New input node</param>
        private GazetteerLookup AddOrUpdateProvince(LinkedGazetteerLookup node, bool withAlias)
        {
            GazetteerLookup existing;

            // The search is skipped when nothing can be found. Without loaded data or orphans,
            // every province node becomes a new entry.
            if (this._hasExisting || this._isOrphanData)
            {
                if (this.TryFindProvince(node, out existing))
                {
                    // withAlias false, as used for orphan-derived provinces, merges only postcodes
                    // and leaves aliases and abbreviation unchanged.
                    IncrementalUpdate(node, existing, withAlias);
                    return existing;
                }
            }

            var newLookup = CreateLookup(node, withAlias);
            this._provinceLookups.Add(newLookup);
            return newLookup;
        }

        private bool TryFindProvince(LinkedGazetteerLookup entry, out GazetteerLookup result)
        {
            // Provinces are matched by name only, case-insensitively, and the first match wins,
            // since provinces have no parent.
            result = this._provinceLookups.FirstOrDefault(e => e.Value.Equals(entry.Name, StringComparison.OrdinalIgnoreCase));
            if (result != null)
            {
                return true;
            }

            return false;
        }

        private GazetteerLookup AddOrUpdateLocality(LinkedGazetteerLookup node, GazetteerLookup provinceLookup)
        {
            GazetteerLookup existing;
            if (this._hasExisting || this._isOrphanData)
            {
                if (this.TryFindLocality(node, provinceLookup, out existing))
                {
                    IncrementalUpdate(node, existing);
                    return existing;
                }
            }

            var newLookup = CreateLookup(node);
            newLookup.ParentId = provinceLookup.Id;
            this._localityLookups.Add(newLookup);
            return newLookup;
        }

        private bool TryFindLocality(LinkedGazetteerLookup entry, GazetteerLookup provinceLookup, out GazetteerLookup result)
        {
            // Requiring the same parent keeps same-named localities under different provinces as
            // separate entries.
            result = this._localityLookups.FirstOrDefault(e => e.Value.Equals(entry.Name, StringComparison.OrdinalIgnoreCase)
                                                            && e.ParentId.Equals(provinceLookup.Id));
            if (result == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Add or Update existing Dependent Locality ingore the name case.
        /// </summary>
        /// <param name="node">New input node</param>
        private GazetteerLookup AddOrUpdateDependentLocality(LinkedGazetteerLookup node, GazetteerLookup localityLookup)
        {
            GazetteerLookup existing;
            if (this._hasExisting || this._isOrphanData)
            {
                if (this.TryFindDependentLocality(node, localityLookup, out existing))
                {
                    IncrementalUpdate(node, existing);
                    return existing;
                }
            }

            var newLookup = CreateLookup(node);
            newLookup.ParentId = localityLookup.Id;
            this._dependentLocalityLookups.Add(newLookup);
            return newLookup;
        }

        private bool TryFindDependentLocality(LinkedGazetteerLookup entry, GazetteerLookup localityLookup, out GazetteerLookup result)
        {
            // As with localities, a dependent locality matches only under the same locality entry.
            result = this._dependentLocalityLookups.FirstOrDefault(e => e.Value.Equals(entry.Name, StringComparison.OrdinalIgnoreCase)
                                                            && e.ParentId.Equals(localityLookup.Id));
            if (result == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Add or Update existing Double Dependent Locality ingore the name case.
        /// </summary>
        /// <param name="node">New input node</param>
        private GazetteerLookup AddOrUpdateDoubleDependentLocality(LinkedGazetteerLookup node, GazetteerLookup dependendLocalityLookup)
        {
            GazetteerLookup existing;
            if (this._hasExisting || this._isOrphanData)
            {
                if (this.TryFindDoubleDependentLocality(node, dependendLocalityLookup, out existing))
                {
                    IncrementalUpdate(node, existing);
                    return existing;
                }
            }

            var newLookup = CreateLookup(node);
            newLookup.ParentId = dependendLocalityLookup.Id;
            this._doubleDependentLocalityLookups.Add(newLookup);
            return newLookup;
        }

        private bool TryFindDoubleDependentLocality(LinkedGazetteerLookup entry, GazetteerLookup dependentLocalityLookup, out GazetteerLookup result)
        {
            // The match requires the same dependent locality parent, so repeated names under
            // different parents stay distinct.
            result = this._doubleDependentLocalityLookups.FirstOrDefault(e => e.Value.Equals(entry.Name, StringComparison.OrdinalIgnoreCase)
                                                            && e.ParentId.Equals(dependentLocalityLookup.Id));
            if (result == null)
            {
                return false;
            }

            return true;
        }
    }
}
