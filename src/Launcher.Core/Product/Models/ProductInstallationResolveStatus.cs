/*
 * Results of resolving an installed product: success, or why the installation was not recognised.
 */
using Semver;

namespace Launcher.Core.Product.Models;

public enum ProductInstallationResolveStatus
{
    Succeeded,
    PathEmpty,
    WrongCode,
    WrongVersion,
    ExeNotFound,
    BuildManifestNotFound,
    UnknownException
}
