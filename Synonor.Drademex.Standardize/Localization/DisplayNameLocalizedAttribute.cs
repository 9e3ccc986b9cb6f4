using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;

namespace Synonor.Drademex.Standardize.Localization
{
    /// <summary>
    /// This is basically very similar to DisplayNameAttribute, 
    /// but it returns the localized string and support multiple locales.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class DisplayNameLocalizedAttribute : DisplayNameAttribute
    {
        /// <summary>
        /// Kept so that the provider type and key can be read back after the display name has
        /// already been resolved.
        /// </summary>
        private Type _resourceManagerProvider;
        private string _resourceKey;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="resourceManagerProvider">
        /// The class which contains a static property that returns 
        /// the current Resource object.  We couldn't pass a ResourceObject
        /// directly to this constructor because only primitive types and
        /// Types are accepted in attribute constructors.
        /// </param>
        /// <param name="resourceKey">
        /// The Name string used to call ResourceObject.GetString()
        /// </param>
        public DisplayNameLocalizedAttribute(Type resourceManagerProvider, string resourceKey)
            : base(LookupResource(resourceManagerProvider, resourceKey))
        {
            this._resourceManagerProvider = resourceManagerProvider;
            this._resourceKey = resourceKey;
        }

        /// <summary>
        /// Getter for resource manager provider
        /// </summary>
        public Type ResourceManagerProvider
        {
            get
            {
                return _resourceManagerProvider;
            }
        }

        /// <summary>
        /// Getter for the resource key
        /// </summary>
        public string ResourceKey
        {
            get
            {
                return _resourceKey;
            }
        }

        /// <summary>
        /// Lookup the resource
        /// </summary>
        internal static string LookupResource(Type resourceManagerProvider, string resourceKey)
        {
            // Only non-public static properties are searched, which matches the internal
            // ResourceManager property of generated resource classes; the first property of type
            // ResourceManager wins.
            foreach (PropertyInfo staticProperty in resourceManagerProvider.GetProperties(BindingFlags.Static | BindingFlags.NonPublic))
            {
                if (staticProperty.PropertyType == typeof(ResourceManager))
                {
                    ResourceManager resourceManager = (ResourceManager)staticProperty.GetValue(null, null);
                    // GetString returns null when the key is missing from the resources, rather
                    // than falling back to the key.
                    return (resourceManager.GetString(resourceKey));
                }
            }
            // With no ResourceManager property on the provider, the key itself becomes the display
            // name.
            return resourceKey;
        }
    }
}
