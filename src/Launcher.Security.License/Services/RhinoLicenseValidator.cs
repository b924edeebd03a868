/*
 * Validates licenses with the Rhino licensing library and maps each outcome to a
 * LicenseValidationResult status. File and XML inputs each get their own library validator, built
 * with the current public key and the time-server setting, and then share one Validate routine.
 * That routine asserts the license, checks the product code, and for licenses that can expire also
 * checks the creation time and the injected time validator. Library exceptions become statuses
 * instead of propagating to the caller.
 */
using Launcher.Core.License;
using Microsoft.Extensions.Logging;
using Rhino.Licensing.Mod;
using LicenseValidator = Rhino.Licensing.Mod.LicenseValidator;

namespace Launcher.Security.License.Services;

public sealed class RhinoLicenseValidator : ILicenseValidator
{
    private readonly ITimeValidator _timeValidator;
    private readonly ILoggerFactory _loggerFactory;
    private readonly ILogger<RhinoLicenseValidator> _logger;

    public RhinoLicenseValidator(
        ITimeValidator timeValidator,
        ILoggerFactory loggerFactory,
        ILogger<RhinoLicenseValidator> logger)
    {
        _timeValidator = timeValidator;
        _loggerFactory = loggerFactory;
        _logger = logger;
    }
    
    public LicenseValidationResult ValidateFile(
        string productCode, 
        string licenseFilePath, 
        string expectedDeviceId)
    {
        // A blank path or a missing file returns FileNotFound before any library validator is
        // built.
        if (string.IsNullOrWhiteSpace(licenseFilePath))
        {
            _logger.LogDebug("File path is null or empty: {ProductCode}", productCode);
            return new LicenseValidationResult(productCode, DateTime.MinValue, LicenseValidationStatus.FileNotFound);
        }
        
        if (File.Exists(licenseFilePath) is false)
        {
            _logger.LogWarning(
                "File does not exists: productCode={ProductCode}, licenseFilePath={LicenseFilePath}", 
                productCode, licenseFilePath);

            return new LicenseValidationResult(productCode, DateTime.MinValue, LicenseValidationStatus.FileNotFound);
        }

        // A new validator on each call picks up the current LicenseConsts.PublicKeyXml.
        var validator = CreateFileValidator(licenseFilePath, expectedDeviceId);

        return Validate(validator, productCode);
    }

    public LicenseValidationResult ValidateXml(
        string productCode, 
        string licenseXml, 
        string expectedDeviceId)
    {
        var validator = CreateXmlValidator(licenseXml, expectedDeviceId);

        return Validate(validator, productCode);
    }

    /// <summary>
    /// The two factory methods differ only in the library class and in whether the third argument
    /// is a file path or the license text itself.
    /// </summary>
    private LicenseValidator CreateFileValidator(string licensePath, string expectedDeviceId)
    {
        var validator = new LicenseValidator(
            _loggerFactory.CreateLogger<LicenseValidator>(),
            LicenseConsts.PublicKeyXml,
            licensePath,
            expectedDeviceId);

        validator.DisableTimeServersCheck = LicenseConsts.DISABLE_TIME_SERVERS_CHECK;

        return validator;
    }
    
    private StringLicenseValidator CreateXmlValidator(string license, string expectedDeviceId)
    {
        var validator = new StringLicenseValidator(
            _loggerFactory.CreateLogger<StringLicenseValidator>(),
            LicenseConsts.PublicKeyXml,
            license,
            expectedDeviceId);

        validator.DisableTimeServersCheck = LicenseConsts.DISABLE_TIME_SERVERS_CHECK;

        return validator;
    }

    private LicenseValidationResult Validate(
        AbstractLicenseValidator validator, 
        string expectedProductCode)
    {
        // Stays DateTime.MinValue if the assertion throws, so early failures report no expiration,
        // while later failures carry the real date.
        var expirationDate = DateTime.MinValue;
        
        try
        {
            // Failures here surface as exceptions, which the catch blocks below map to statuses.
            validator.AssertValidLicense();

            // Endless licenses report DateTime.MaxValue as their expiration.
            expirationDate = validator.IsEndless ? DateTime.MaxValue : validator.ExpirationDate;

            // The comparison ignores case, so a license for "abc" passes when "ABC" is expected; a
            // missing attribute logs a null actual value and returns WrongProduct.
            if (validator.LicenseAttributes.TryGetValue("ProductCode", out var actualProductCode) is false || 
                string.Equals(actualProductCode, expectedProductCode, StringComparison.OrdinalIgnoreCase) is false)
            {
                _logger.LogCritical(
                    "Product code mismatch: expected={Expected}, actual={Actual}", 
                    expectedProductCode, actualProductCode);

                return new LicenseValidationResult(
                    expectedProductCode, 
                    expirationDate, 
                    LicenseValidationStatus.WrongProduct, 
                    null);
            }
            
            // An endless license is valid once the assertion and the product check pass; it skips
            // the creation-time and clock checks.
            if (validator.IsEndless)
            {
                return new LicenseValidationResult(expectedProductCode, expirationDate, LicenseValidationStatus.Valid, null);
            }  
            
            // Licenses that can expire must carry a parseable CreatedAt attribute; a missing or
            // unparseable value gives InvalidData.
            if (validator.LicenseAttributes.TryGetValue("CreatedAt", out var createdAtStr) is false)
            {
                _logger.LogCritical("Created at not found: {ProductCode}", expectedProductCode);
                return new LicenseValidationResult(expectedProductCode, expirationDate, LicenseValidationStatus.InvalidData, null);
            }

            // Parsed with the current culture's date rules.
            if (DateTime.TryParse(createdAtStr, out var createdAt) is false)
            {
                _logger.LogCritical(
                    "Failed to parse created at: productCode={ProductCode}, createdAt={CreatedAt}", 
                    expectedProductCode, createdAtStr);

                return new LicenseValidationResult(
                    expectedProductCode, 
                    expirationDate, 
                    LicenseValidationStatus.InvalidData);
            }

            // A creation time later than the current UTC clock is treated as time manipulation.
            if (createdAt > DateTime.UtcNow)
            {
                return new LicenseValidationResult(
                    expectedProductCode, 
                    expirationDate, 
                    LicenseValidationStatus.TimeManipulation);
            }
            
            // The time validator runs only for licenses that can expire, and a false result is
            // reported the same way as a future creation time.
            if (_timeValidator.Validate() is false)
            {
                return new LicenseValidationResult(
                    expectedProductCode, 
                    expirationDate, 
                    LicenseValidationStatus.TimeManipulation);
            }
            
            // Reached only when every check above has passed.
            return new LicenseValidationResult(expectedProductCode, expirationDate, LicenseValidationStatus.Valid);
        }
        catch (LicenseFileNotFoundException e)
        {
            _logger.LogError(e, "File not found: {ProductCode}", expectedProductCode);
            return new LicenseValidationResult(expectedProductCode, expirationDate, LicenseValidationStatus.FileNotFound);
        }
        catch (WrongMachineIdException e)
        {
            _logger.LogError(e, "Wrong device: {ProductCode}", expectedProductCode);
            return new LicenseValidationResult(expectedProductCode, expirationDate, LicenseValidationStatus.WrongDevice);
        }
        catch (LicenseExpiredException e)
        {
            // Expiry and a missing internet connection are logged at debug level, not error level.
            _logger.LogDebug(e, "Expired: {ProductCode}", expectedProductCode);
            return new LicenseValidationResult(expectedProductCode, expirationDate, LicenseValidationStatus.Expired);
        }
        catch (NoInternetConnectionException e)
        {
            _logger.LogDebug(e, "No internet: {ProductCode}", expectedProductCode);

            return new LicenseValidationResult(
                expectedProductCode,
                expirationDate,
                LicenseValidationStatus.NoInternet);
        }
        catch (RhinoLicensingException e)
        {
            // Caught after the more specific library exceptions, so any other
            // RhinoLicensingException is reported as InvalidSignature.
            _logger.LogError(e, "Invalid signature: {ProductCode}", expectedProductCode);
            return new LicenseValidationResult(expectedProductCode, expirationDate, LicenseValidationStatus.InvalidSignature);
        }
        catch (Exception e)
        {
            // Anything else, including an exception thrown by the time validator, becomes
            // UnknownException with the exception message.
            _logger.LogCritical(e, "Unknown error: {ProductCode}", expectedProductCode);

            return new LicenseValidationResult(
                expectedProductCode,
                expirationDate,
                LicenseValidationStatus.UnknownException,
                e.Message);
        }
    }
}
