// Stand-in for the Rhino.Licensing.Mod package, which no registry here serves: only the members that
// RhinoLicenseValidator calls. A licence is an XML document
//   <license machineId="..." expiration="2030-01-01T00:00:00Z"><attribute name="ProductCode">X</attribute>...</license>
// signed with an enveloped XML signature. Its signature is checked against the public key for
// real, then its machine id and expiry; no expiration attribute means an endless licence.
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Microsoft.Extensions.Logging;

namespace Rhino.Licensing.Mod;

public class RhinoLicensingException(string message) : Exception(message);

public class LicenseFileNotFoundException(string message) : RhinoLicensingException(message);

public class WrongMachineIdException(string message) : RhinoLicensingException(message);

public class LicenseExpiredException(string message) : RhinoLicensingException(message);

public class NoInternetConnectionException(string message) : RhinoLicensingException(message);

public abstract class AbstractLicenseValidator(ILogger logger, string publicKeyXml, string expectedMachineId)
{
    /// <summary>
    /// Rhino.Licensing checks the clock against network time servers unless this is set. This stub
    /// never reads the flag and contacts no time server: only the signature, the machine id and the
    /// expiry are checked.
    /// </summary>
    public bool DisableTimeServersCheck { get; set; }

    public DateTime ExpirationDate { get; private set; } = DateTime.MinValue;

    public bool IsEndless { get; private set; }

    public IDictionary<string, string> LicenseAttributes { get; } = new Dictionary<string, string>();

    protected abstract string ReadLicense();

    public void AssertValidLicense()
    {
        var document = new XmlDocument { PreserveWhitespace = true };
        try
        {
            document.LoadXml(ReadLicense());
        }
        catch (XmlException e)
        {
            throw new RhinoLicensingException($"License is not valid XML: {e.Message}");
        }

        if (document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl) is not { Count: 1 } signatures)
        {
            throw new RhinoLicensingException("License is not signed");
        }

        using var rsa = RSA.Create();
        rsa.FromXmlString(publicKeyXml);
        var signedXml = new SignedXml(document);
        signedXml.LoadXml((XmlElement)signatures[0]!);
        if (!signedXml.CheckSignature(rsa))
        {
            throw new RhinoLicensingException("License signature does not match the public key");
        }

        var root = document.DocumentElement!;
        var machineId = root.GetAttribute("machineId");
        if (!string.Equals(machineId, expectedMachineId, StringComparison.OrdinalIgnoreCase))
        {
            throw new WrongMachineIdException($"License is for machine '{machineId}'");
        }

        foreach (XmlElement attribute in root.GetElementsByTagName("attribute"))
        {
            LicenseAttributes[attribute.GetAttribute("name")] = attribute.InnerText;
        }

        var expiration = root.GetAttribute("expiration");
        IsEndless = string.IsNullOrEmpty(expiration);
        if (IsEndless)
        {
            return;
        }

        ExpirationDate = DateTime.Parse(expiration, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
        if (ExpirationDate < DateTime.UtcNow)
        {
            logger.LogDebug("License expired at {ExpirationDate}", ExpirationDate);
            throw new LicenseExpiredException($"License expired at {ExpirationDate:O}");
        }
    }
}

public class LicenseValidator(ILogger<LicenseValidator> logger, string publicKeyXml, string licensePath, string expectedMachineId)
    : AbstractLicenseValidator(logger, publicKeyXml, expectedMachineId)
{
    protected override string ReadLicense() => File.Exists(licensePath)
        ? File.ReadAllText(licensePath)
        : throw new LicenseFileNotFoundException($"License file not found: {licensePath}");
}

public class StringLicenseValidator(ILogger<StringLicenseValidator> logger, string publicKeyXml, string license, string expectedMachineId)
    : AbstractLicenseValidator(logger, publicKeyXml, expectedMachineId)
{
    protected override string ReadLicense() => license;
}
