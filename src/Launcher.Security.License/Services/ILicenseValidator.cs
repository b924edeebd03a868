/*
 * Checks a license, given either as a file path or as an XML string, against a product code and
 * the device id the license must match.
 */
using Launcher.Core.License;

namespace Launcher.Security.License.Services;

public interface ILicenseValidator
{
    LicenseValidationResult ValidateFile(
        string productCode, 
        string licenseFilePath, 
        string expectedDeviceId);
    
    LicenseValidationResult ValidateXml(
        string productCode,
        string licenseXml,
        string expectedDeviceId);
}
