/*
 * Wraps a string map keyed by two-letter ISO language code; Get returns the entry for a culture's
 * language, or null if absent.
 */
using System.Globalization;

namespace Launcher.Core.Product.Models;

public class LocStrings
{
    public readonly IReadOnlyDictionary<string, string> Map;

    public LocStrings(IReadOnlyDictionary<string, string> map)
    {
        Map = map;
    }

    public string? Get(CultureInfo cultureInfo)
    {
        Map.TryGetValue(cultureInfo.TwoLetterISOLanguageName, out var value);
        return value;
    }
}
