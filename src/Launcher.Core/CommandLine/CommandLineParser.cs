namespace Launcher.Core.CommandLine;

/// <summary>
/// The program's options: "--name value" or a bare "--flag" (whose value is null).
/// </summary>
public sealed record CommandLineArgs(IReadOnlyDictionary<string, string?> Options);

public static class CommandLineParser
{
    public static CommandLineArgs Parse(string[] args)
    {
        var options = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i < args.Length; i++)
        {
            if (!args[i].StartsWith("--", StringComparison.Ordinal))
            {
                continue;
            }

            var hasValue = i + 1 < args.Length && !args[i + 1].StartsWith("--", StringComparison.Ordinal);
            options[args[i][2..]] = hasValue ? args[++i] : null;
        }

        return new CommandLineArgs(options);
    }
}
