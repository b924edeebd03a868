/*
 * Describes a product as installed locally and compares its version with remote release info to
 * choose an update mode. Assets stays reactive so it can be replaced after construction, while the
 * identifying fields are fixed.
 */
using Reactive.Bindings;
using Semver;

namespace Launcher.Core.Product.Models
{
    public class ProductInstalledInfo
    {
        public readonly string Code;
        public readonly string Name;
        public readonly SemVersion Version;
        public readonly ProductInstallationManifest Manifest;

        public readonly ReactivePropertySlim<ProductAssets> Assets =
            new ReactivePropertySlim<ProductAssets>();

        public ProductInstalledInfo(
            string code,
            string name,
            SemVersion version,
            ProductInstallationManifest manifest,
            ProductAssets assets)
        {
            Code = code;
            Name = name;
            Version = version;
            Manifest = manifest;
            Assets.Value = assets;
        }

        /// <summary>
        /// Checks are ordered so the stricter Force wins over Soft. For example, installed 1.2.0
        /// with min 1.0.0 and latest 1.3.0 gives Soft, while min 1.3.0 would give Force. If no
        /// remote info is known, there is no update.
        /// </summary>
        public ProductUpdateMode DefineMode(ProductRemoteInfo remoteInfo)
        {
            if (remoteInfo == null) return ProductUpdateMode.None;
            if (Version.ComparePrecedenceTo(remoteInfo.MinVersion) < 0) return ProductUpdateMode.Force;
            if (Version.ComparePrecedenceTo(remoteInfo.LatestVersion) < 0) return ProductUpdateMode.Soft;
            return ProductUpdateMode.None;
        }
    }
}
