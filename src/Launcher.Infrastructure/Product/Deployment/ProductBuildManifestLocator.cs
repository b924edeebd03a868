/*
 * Reads the build manifest inside an installed product's folder, at a relative path taken from
 * storage options. It returns the deserialized manifest, or null when the file is absent.
 */
using Launcher.Infrastructure.Configuration;
using Microsoft.Extensions.Options;
using System.IO;
using System.Text.Json;

namespace Launcher.Infrastructure.Product.Deployment;

public class ProductBuildManifestLocator
{
    private readonly ProductStorageOptions _storageOptions;

    public ProductBuildManifestLocator(IOptions<ProductStorageOptions> storageOptions)
    {
        _storageOptions = storageOptions.Value;
    }

    public ProductBuildManifest? Locate(string rootPath)
    {
        string buildManifestPath = Path.Combine(rootPath, _storageOptions.BuildManifestRelativePath);

        if (!File.Exists(buildManifestPath))
        {
            return null;
        }

        string json = File.ReadAllText(buildManifestPath);
        // Default serializer options apply, so property names must match exactly; malformed JSON
        // throws, and a literal null yields null.
        return JsonSerializer.Deserialize<ProductBuildManifest>(json);
    }
}
