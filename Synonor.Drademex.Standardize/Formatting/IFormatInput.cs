/*
 * Formatting input made of named elements that are added one at a time and found by name, plus the
 * layout country.
 */
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Formatting
{
    public interface IFormatInput
    {
        ReadOnlyCollection<Element> Elements { get; }
        void AddElement(string elementName, string elementValue);
        bool TryGetElement(string elementName, out Element element);
        string LayoutCountry { get; }
    }
}
