using Avalonia;
using Avalonia.Controls;
using Launcher.App.Assets;

namespace Launcher.App.Utils;

public static class ResourceUtils
{
    /// <summary>
    /// The text of a resource key: the application's resources first, then StringRes; the key
    /// itself when neither has it.
    /// </summary>
    public static string KeyToString(string key)
    {
        if (Application.Current is IResourceHost host && host.TryFindResource(key, out var resource) && resource is string text)
        {
            return text;
        }

        return StringRes.ResourceManager.GetString(key, StringRes.Culture) ?? key;
    }
}
