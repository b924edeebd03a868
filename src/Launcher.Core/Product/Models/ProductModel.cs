/*
 * Aggregates everything known about one product, keyed by Code. It holds installed state, remote
 * release info, license validation and any active deployment as reactive properties. CanUpdate is
 * derived from all four and recomputes whenever any of them changes. Every property and the
 * CanUpdate subscription are owned by one CompositeDisposable, so a single Dispose tears them all
 * down.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Launcher.Core.License;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Launcher.Core.Product.Models
{
    public sealed class ProductModel : System.IDisposable
    {
        public readonly string Code;

        public readonly ReactivePropertySlim<ProductInstalledInfo> InstalledInfo =
            new ReactivePropertySlim<ProductInstalledInfo>();

        public readonly ReactivePropertySlim<ProductRemoteInfo> RemoteInfo =
            new ReactivePropertySlim<ProductRemoteInfo>();

        public readonly ReactivePropertySlim<LicenseValidationResult> LicenseValidationResult =
            new ReactivePropertySlim<LicenseValidationResult>();

        public readonly ReactivePropertySlim<ProductDeploymentHandle> DeploymentHandle =
            new ReactivePropertySlim<ProductDeploymentHandle>();

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public ProductModel(string code)
        {
            Code = code;

            // Registering the source properties here lets Dispose release them together with the
            // derived CanUpdate.
            _disposables.Add(InstalledInfo);
            _disposables.Add(RemoteInfo);
            _disposables.Add(LicenseValidationResult);
            _disposables.Add(DeploymentHandle);

            // ReactivePropertySlim emits its current value on subscribe, so CombineLatest produces
            // a value immediately instead of waiting for all four sources to change.
            CanUpdate =
                Observable.CombineLatest(
                        InstalledInfo,
                        LicenseValidationResult,
                        RemoteInfo,
                        DeploymentHandle,
                        (i, l, r, d) =>
                        {
                            var updateMode = i?.DefineMode(r) ?? ProductUpdateMode.None;
                            // An update is offered only when the product is installed, its license
                            // is valid, the remote version is newer and no deployment is in
                            // progress. A non-null handle blocks it.
                            return i != null && l != null && l.IsValid &&
                                   updateMode != ProductUpdateMode.None && d == null;
                        })
                    .ToReadOnlyReactivePropertySlim(false)
                    .AddTo(_disposables);
        }

        public bool IsLicenseValid
        {
            get
            {
                var result = LicenseValidationResult.Value;
                return result != null && result.IsValid;
            }
        }

        /// <summary>
        /// Prefers the installed name and falls back to the remote one. It is null when neither is
        /// known.
        /// </summary>
        public string Name => InstalledInfo.Value?.Name ?? RemoteInfo.Value?.Name;

        public IReadOnlyReactiveProperty<bool> CanUpdate { get; }

        public void Dispose() => _disposables.Dispose();
    }
}
