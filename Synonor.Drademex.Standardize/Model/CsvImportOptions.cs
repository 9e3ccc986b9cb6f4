/*
 * Exposes CSV import settings as typed properties over the base class's named settings, reading
 * through GetSetting and writing through AddSetting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Synonor.Drademex.Standardize.Model
{
    public class CsvImportOptions : ImportOptions
    {
        public string ConfigurationContext
        {
            get { return GetSetting("ConfigurationContext") as string; }
            set { AddSetting("ConfigurationContext", value); }
        }

        /// <summary>
        /// Removes any earlier entry before adding, so the new value replaces it.
        /// </summary>
        public string FileDirectory
        {
            get { return GetSetting("FileDirectory") as string; }
            set
            {
                RemoveSetting("FileDirectory");
                AddSetting("FileDirectory", value);
            }
        }

        public string ConfigurationName
        {
            get { return GetSetting("ConfigurationName") as string; }
            set { AddSetting("ConfigurationName", value); }
        }

        public CsvImportMode WriteMode
        {
            // The cast unboxes whatever was stored under WriteMode, so that setting must hold a
            // CsvImportMode.
            get { return (CsvImportMode)GetSetting("WriteMode"); }
            set { AddSetting("WriteMode", value); }
        }

        public ImportResourceType ResourceType
        {
            get { return (ImportResourceType)GetSetting("ResourceType"); }
            set { AddSetting("ResourceType", value); }
        }

        public bool HasHeader
        {
            // Convert.ToBoolean with the invariant culture accepts either a stored bool or a
            // string such as "true"; a null value converts to false.
            get { return Convert.ToBoolean(GetSetting("HasHeader"), CultureInfo.InvariantCulture); }
            set { AddSetting(name: "HasHeader", value: value); }
        }

        /// <summary>
        /// Reads the key "FileMapping", the same key AddFileMappings writes; the as cast gives null
        /// when nothing of type Dictionary&lt;string, string&gt; is stored.
        /// </summary>
        public Dictionary<string, string> FileMappings
        {
            get { return GetSetting("FileMapping") as Dictionary<string, string>; }
        }

        public void AddFileMappings(Dictionary<string, string> fileTokenMapping)
        {
            AddSetting("FileMapping", fileTokenMapping);
        }
    }
}
