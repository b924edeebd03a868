namespace Launcher.Infrastructure.Product.Deployment;

/// <summary>
/// The manifest that ships inside a product build, at ProductStorage:BuildManifestRelativePath.
/// </summary>
public sealed record ProductBuildManifest(string ProductCode, string Version);
