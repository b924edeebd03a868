/*
 * Checks the user-facing text ErrorMessageMapper gives for each kind of result it accepts:
 * deployment handles, licence activation and validation results, and launch results. A user's
 * cancellation and a valid licence map to null rather than to a message.
 */
using Launcher.App.Utils;
using Launcher.Core.License;
using Launcher.Core.Net;
using Launcher.Core.Product.Models;
using Semver;

namespace Launcher.Tests;

public class ErrorMessageTests
{
    /// <summary>
    /// Builds a fresh handle with placeholder product data; each case takes its own, so a failure
    /// recorded on one handle does not carry into the next case.
    /// </summary>
    private static ProductDeploymentHandle Handle() => new("/tmp/x", new ProductRemoteInfo("a", "A",
        new LocStrings(new Dictionary<string, string>()), SemVersion.Parse("1.0.0"), SemVersion.Parse("1.0.0"), 1, "00",
        new LocStrings(new Dictionary<string, string>()), [], "i.png", "p.zip"), CancellationToken.None);

    [Fact]
    public void Each_status_group_maps_to_its_message()
    {
        var netFailed = Handle();
        // A network failure during download is phrased from its error code, here Timeout.
        netFailed.Download.Failed(new NetError(NetErrorCode.Timeout));
        Assert.Equal("The download failed: the server did not answer in time.", ErrorMessageMapper.GetErrorMessage(netFailed));

        var corrupt = Handle();
        corrupt.Download.Failed(ProductDownloadStatus.WrongChecksum);
        Assert.Contains("checksum is wrong", ErrorMessageMapper.GetErrorMessage(corrupt));

        var notEmpty = Handle();
        // Path validation and resolve failures are reported as installation errors on the same
        // handle type.
        notEmpty.Installation.CheckPathValidationResult(new ProductDestPathValidationResult(ProductDestPathValidationStatus.DirectoryNotEmpty));
        Assert.Equal("The folder can't be used: the folder is not empty.", ErrorMessageMapper.GetErrorMessage(notEmpty));

        var wrongProduct = Handle();
        wrongProduct.Installation.CheckResolveResult(ProductInstallationResolveResult.Failed(ProductInstallationResolveStatus.WrongCode));
        Assert.Contains("holds another product", ErrorMessageMapper.GetErrorMessage(wrongProduct));

        var cancelled = Handle();
        cancelled.Download.Cancelled();
        Assert.Null(ErrorMessageMapper.GetErrorMessage(cancelled));

        // A licence request rejected with Forbidden is described as refused, the wording AppTests
        // expects after a failed activation.
        Assert.Equal("The licence could not be activated: the server refused the request.", ErrorMessageMapper.GetErrorMessage(
            new LicenseActivationResult("a", LicenseActivationStatus.NetError, null, new NetError(NetErrorCode.Forbidden))));
        // An invalid activation is explained through its validation result, here a bad signature.
        var unsigned = new LicenseValidationResult("a", DateTime.MinValue, LicenseValidationStatus.InvalidSignature);
        Assert.Contains("not genuine", ErrorMessageMapper.GetErrorMessage(new LicenseActivationResult("a", LicenseActivationStatus.Invalid, unsigned)));
        Assert.Null(ErrorMessageMapper.GetErrorMessage(new LicenseActivationResult("a", LicenseActivationStatus.Cancelled)));

        var expired = new LicenseValidationResult("a", DateTime.MinValue, LicenseValidationStatus.Expired);
        // A launch blocked by an expired licence reports the licence state, not a launch failure.
        Assert.Equal("The licence has expired.", ErrorMessageMapper.GetErrorMessage(ProductLaunchResult.InvalidLicense(expired)));
        Assert.Contains("program is missing", ErrorMessageMapper.GetErrorMessage(ProductLaunchResult.Failed(ProductLaunchStatus.ExecutorNotFound)));
        Assert.Null(ErrorMessageMapper.GetErrorMessage(ProductLaunchResult.Cancelled()));

        // A missing licence file has its own message, while a valid licence gives none.
        Assert.Equal("No licence is installed for this product.", ErrorMessageMapper.GetErrorMessage(
            new LicenseValidationResult("a", DateTime.MinValue, LicenseValidationStatus.FileNotFound)));
        Assert.Null(ErrorMessageMapper.GetErrorMessage(new LicenseValidationResult("a", DateTime.MaxValue, LicenseValidationStatus.Valid)));
    }
}
