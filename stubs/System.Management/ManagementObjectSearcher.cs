// Stand-in for System.Management off Windows, where WMI does not exist: only the members that
// WmiDeviceIdProvider calls. A query "SELECT <property> FROM <class>" is answered from this machine:
// the DMI serial numbers under /sys/class/dmi/id and the machine id. A class it does not know
// answers no objects, as WMI does for a class with no instances.
using System.Collections;
using System.Text.RegularExpressions;

namespace System.Management;

public sealed class PropertyData(object? value)
{
    public object? Value { get; } = value;
}

public sealed class PropertyDataCollection(IReadOnlyDictionary<string, string> values)
{
    public PropertyData? this[string name] => values.TryGetValue(name, out var value) ? new PropertyData(value) : null;
}

public class ManagementBaseObject(IReadOnlyDictionary<string, string> values)
{
    public PropertyDataCollection Properties { get; } = new(values);
}

public sealed class ManagementObjectCollection(IReadOnlyList<ManagementBaseObject> items) : IEnumerable<ManagementBaseObject>, IDisposable
{
    public IEnumerator<ManagementBaseObject> GetEnumerator() => items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public void Dispose() { }
}

public sealed partial class ManagementObjectSearcher(string queryString) : IDisposable
{
    private static readonly Dictionary<string, string> SERIAL_SOURCES = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Win32_BaseBoard"] = "/sys/class/dmi/id/board_serial",
        ["Win32_BIOS"] = "/sys/class/dmi/id/product_serial",
        ["Win32_OperatingSystem"] = "/etc/machine-id",
    };

    public ManagementObjectCollection Get()
    {
        var className = FromClause().Match(queryString).Groups[1].Value;
        if (!SERIAL_SOURCES.TryGetValue(className, out var path))
        {
            return new ManagementObjectCollection([]);
        }

        string serial;
        try
        {
            serial = File.ReadAllText(path).Trim();
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            serial = string.Empty;
        }

        return new ManagementObjectCollection([new ManagementBaseObject(new Dictionary<string, string> { ["SerialNumber"] = serial })]);
    }

    public void Dispose() { }

    [GeneratedRegex(@"\bFROM\s+(\w+)", RegexOptions.IgnoreCase)]
    private static partial Regex FromClause();
}
