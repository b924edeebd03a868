/*
 * Licence tests against the TestHost service graph. Local validation moves from no file, to an
 * unsigned file, to one signed with a freshly generated RSA key, and each step checks the status
 * it is refused with. Activation against the backend stub fails with a Forbidden net error. That
 * failure is also pushed to ActivationFinished subscribers, and no licence folder is created.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Launcher.Core.Device;
using Launcher.Core.License;
using Launcher.Core.Net;

namespace Launcher.Tests;

public class LicenseTests
{
    [Fact]
    public async Task Missing_unsigned_or_foreign_signed_licences_are_refused_with_their_status()
    {
        using var host = new TestHost();
        var service = host.Get<ILicenseService>();
        var deviceId = host.Get<IDeviceIdProvider>().Get();
        // The licence carries this machine's device id and the product code, so only the signature
        // differs between the refused cases.
        var license = $"<license machineId=\"{deviceId}\"><attribute name=\"ProductCode\">cell-lab</attribute></license>";
        var path = host.PathOf("Licenses/cell-lab.lic");

        // Checked before the Licenses folder exists.
        Assert.Equal(LicenseValidationStatus.FileNotFound, (await service.ValidateLocalAsync("cell-lab", "CellLab")).Status);

        Directory.CreateDirectory(host.PathOf("Licenses"));
        File.WriteAllText(path, license);
        Assert.Equal(LicenseValidationStatus.InvalidSignature, (await service.ValidateLocalAsync("cell-lab", "CellLab")).Status);

        // A well-formed enveloped signature from an unrelated key must still give
        // InvalidSignature.
        File.WriteAllText(path, SignWithForeignKey(license));
        var foreign = await service.ValidateLocalAsync("cell-lab", "CellLab");
        Assert.Equal(LicenseValidationStatus.InvalidSignature, foreign.Status);
        Assert.False(foreign.IsValid);
    }

    [Fact]
    public async Task Activation_is_refused_by_the_licence_server_and_reported()
    {
        using var host = new TestHost();
        var service = host.Get<ILicenseService>();
        var reported = new List<LicenseActivationResult>();
        // The subscription is disposed at the end of the test, and every result pushed meanwhile
        // is recorded.
        using var _ = service.ActivationFinished.Subscribe(reported.Add);

        var result = await service.ActivateAsync("KEY-1234", "cell-lab");

        Assert.Equal(LicenseActivationStatus.NetError, result.Status);
        Assert.Equal(NetErrorCode.Forbidden, result.NetError?.Code);
        Assert.True(result.Status.IsError());
        // Exactly one notification is expected, equal to the returned result.
        Assert.Equal([result], reported);
        // A refused activation leaves no licence storage folder behind.
        Assert.False(Directory.Exists(host.PathOf("Licenses")));
    }

    /// <summary>
    /// Builds an XML-DSig enveloped signature over the whole document with a new 2048-bit key. The
    /// empty reference URI covers the entire document, and the enveloped transform excludes the
    /// Signature element itself from the digest.
    /// </summary>
    private static string SignWithForeignKey(string license)
    {
        // Whitespace is preserved so the serialized text matches what was digested.
        var document = new XmlDocument { PreserveWhitespace = true };
        document.LoadXml(license);
        using var key = RSA.Create(2048);
        var signed = new SignedXml(document) { SigningKey = key };
        var reference = new Reference("");
        reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
        signed.AddReference(reference);
        signed.ComputeSignature();
        // The Signature element is imported into the document and appended under the root element.
        document.DocumentElement!.AppendChild(document.ImportNode(signed.GetXml(), true));
        return document.OuterXml;
    }
}
