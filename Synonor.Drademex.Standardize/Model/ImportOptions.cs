/*
 * Holds named option values as objects; the CSV reader stores "HasHeader" here after reading each
 * file.
 */
using System.Collections.Generic;

namespace Synonor.Drademex.Standardize.Model
{
    public class ImportOptions
    {
        private Dictionary<string, object> _settings;

        public ImportOptions()
        {
            _settings = new Dictionary<string, object>();
        }

        /// <summary>
        /// Inserts a new name or overwrites the existing value, so repeated calls never throw.
        /// </summary>
        public void AddSetting(string name, object value)
        {
            if (_settings.ContainsKey(name))
            {
                _settings[name] = value;
                return;
            }

            _settings.Add(name, value);
        }

        public void RemoveSetting(string settingName)
        {
            _settings.Remove(settingName);
        }

        /// <summary>
        /// Throws KeyNotFoundException for a name never added, while RemoveSetting on such a name
        /// does nothing.
        /// </summary>
        public object GetSetting(string settingName)
        {
            return _settings[settingName];
        }
    }
}
