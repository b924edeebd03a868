/*
 * Keeps the installed products' manifests in one indented JSON file at the configured path. Each
 * operation has a synchronous and an asynchronous form that behave the same. Every change loads
 * the whole list, edits it in memory and writes the whole list back. Adding replaces any entry
 * with the same root folder, while removing matches by the manifest's own equality. A missing file
 * or a JSON null reads as an empty list, and saving creates the file's folder when needed.
 */
using Launcher.Core.Product.Models;
using Launcher.Infrastructure.Configuration;
using Microsoft.Extensions.Options;
using System.IO;
using System.Text.Json;

namespace Launcher.Infrastructure.Product.Deployment;

public sealed class ProductInstallationManifestStore
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading; this one shared
    /// instance is used for every read and write, so files written here read back with the same
    /// shape.
    /// </summary>
    private static readonly JsonSerializerOptions SERIALIZER_OPTIONS = new(JsonSerializerDefaults.Web)
    { WriteIndented = true };

    public ProductInstallationManifestStore(IOptions<ProductStorageOptions> options)
    {
        _storageOptions = options.Value;
    }

    private readonly ProductStorageOptions _storageOptions;

    public async Task<IReadOnlyList<ProductInstallationManifest>> LoadAsync(CancellationToken cancellationToken = default)
    {
        string manifestPath = GetManifestPath();

        // No file yet means nothing is recorded, so an empty list is returned rather than an
        // error.
        if (!File.Exists(manifestPath))
        {
            return new List<ProductInstallationManifest>();
        }

        string manifestsJson = await File.ReadAllTextAsync(manifestPath, cancellationToken);
        List<ProductInstallationManifest>? installedManifests = JsonSerializer.Deserialize<List<ProductInstallationManifest>>(manifestsJson, SERIALIZER_OPTIONS);
        // A file containing just 'null' deserializes to null and is treated as an empty list.
        return installedManifests ?? new List<ProductInstallationManifest>();
    }

    public IReadOnlyList<ProductInstallationManifest> Load()
    {
        string manifestPath = GetManifestPath();

        if (!File.Exists(manifestPath))
        {
            return new List<ProductInstallationManifest>();
        }

        string manifestsJson = File.ReadAllText(manifestPath);
        List<ProductInstallationManifest>? installedManifests = JsonSerializer.Deserialize<List<ProductInstallationManifest>>(manifestsJson, SERIALIZER_OPTIONS);
        return installedManifests ?? new List<ProductInstallationManifest>();
    }

    public async Task AddAsync(ProductInstallationManifest manifest, CancellationToken cancellationToken = default)
    {
        List<ProductInstallationManifest> installManifests = (await LoadAsync(cancellationToken)).ToList();
        // The new manifest goes at the end of the list, replacing any entry with the same
        // RootPath, and then the full list is written back.
        AddOrReplace(installManifests, manifest);
        await SaveAsync(installManifests, cancellationToken);
    }

    public void Add(ProductInstallationManifest manifest)
    {
        List<ProductInstallationManifest> installManifests = Load().ToList();
        AddOrReplace(installManifests, manifest);
        Save(installManifests);
    }

    public async Task<bool> RemoveAsync(ProductInstallationManifest manifest, CancellationToken cancellationToken = default)
    {
        if (manifest == null)
        {
            return false;
        }

        List<ProductInstallationManifest> manifests = (await LoadAsync(cancellationToken)).ToList();

        // List.Remove uses ProductInstallationManifest's Equals, not RootPath as AddOrReplace
        // does, so the argument must compare equal to the copy read from disk. If it does not,
        // false is returned and nothing is written.
        if (!manifests.Remove(manifest))
        {
            return false;
        }

        await SaveAsync(manifests, cancellationToken);
        return true;
    }

    public bool Remove(ProductInstallationManifest manifest)
    {
        if (manifest == null)
        {
            return false;
        }

        List<ProductInstallationManifest> manifests = Load().ToList();

        if (!manifests.Remove(manifest))
        {
            return false;
        }

        Save(manifests);
        return true;
    }

    private async Task SaveAsync(IReadOnlyList<ProductInstallationManifest> manifests, CancellationToken cancellationToken = default)
    {
        string manifestPath = GetManifestPath();
        // The configured path may point into a folder that does not exist yet; the ! assumes the
        // path has a directory part.
        Directory.CreateDirectory(Path.GetDirectoryName(manifestPath)!);

        string manifestsJson = JsonSerializer.Serialize(manifests, SERIALIZER_OPTIONS);
        await File.WriteAllTextAsync(manifestPath, manifestsJson, cancellationToken);
    }

    private void Save(IReadOnlyList<ProductInstallationManifest> manifests)
    {
        string manifestPath = GetManifestPath();
        Directory.CreateDirectory(Path.GetDirectoryName(manifestPath)!);

        string manifestsJson = JsonSerializer.Serialize(manifests, SERIALIZER_OPTIONS);
        File.WriteAllText(manifestPath, manifestsJson);
    }

    private string GetManifestPath()
    {
        // Forward slashes become the platform separator before environment variables are expanded.
        return Environment.ExpandEnvironmentVariables(_storageOptions.InstallManifestsPath.Replace('/', Path.DirectorySeparatorChar));
    }

    private void AddOrReplace(List<ProductInstallationManifest> manifests, ProductInstallationManifest manifest)
    {
        // RootPath is compared with ordinal, case-sensitive string equality. Example: with [A at
        // 'C:/x', B at 'C:/y'], adding A2 at 'C:/x' gives [B, A2], so a replaced entry moves to
        // the end.
        var existing = manifests.Find(m => m.RootPath == manifest.RootPath);

        if (existing != null)
        {
            manifests.Remove(existing);
        }

        manifests.Add(manifest);
    }
}
