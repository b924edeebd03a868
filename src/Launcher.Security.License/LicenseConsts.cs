/*
 * Holds the license constants: a relative activation path, two RSA public keys in XML form, the
 * time-server switch passed to the Rhino validators, and the public key that validation actually
 * uses.
 */
namespace Launcher.Security.License;

public static class LicenseConsts
{
    public const string ACTIVATION_URL = "api/activation/activate";

    public const string DEVELOPMENT_PUBLIC_KEY_XML = "<RSAKeyValue><Modulus>yGpxZwCH7gxwRUR8r86G5zIvY/nikssR3GuxSF3ccLe1Yc6Kibo3P++zKm8FjOcx1MPK43aLcaxh6MskILsBoEh7Atz3N+r60gUnS4A6+IvYaUSv8GochZ2n4yOK/QGaQwHre7UJTaqmrnPE7okii7QNxsq6X8Z9ieP9IyGao4FrgjnsTz+3O8eI32ltU606AEbfYIjCOvzANBYxtCmpCz/bOF2GipRQKdjLngdC0cLp+riC5550qxaxSu06oebum3mqdM06aghnb9bYc73kyTB/tLd/pg+Gjas3hv4iEWxc989XqPhuNTisUSssVQxX5kc817Z3OkytARC8ilAkmQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
    public const string PRODUCTION_PUBLIC_KEY_XML = "<RSAKeyValue><Modulus>xmQe+M1VywLvSyApr3ttJDJiOvRDliLHHUYausV76xHkx9tSLCp7fCch4Us9BAsriz+IpJ/eNuSYO8anyxczZjzZPsNbrDK4ONT3E2Ae3rVW0pYHgkaNodhJ0XM+lu4NT5GFoAaorXYGrjne+X2CiDgacBpmcpg8z1iONLQsjYa1yJs7j9qh8Unt8cIw87tOsXADUNWrDY72LZBqaqvwNURGNauxtyF1AD+YY+oeA3D1N0fs2llostmOhXZoGTVPz5RI0PmOuFjkG0yOQsTXc38RuXcsSMcPy229WlfzbecngJWpXltCYVmfmc4vCd9A8RAEhXyqtXGnFwfGmhlAsxUPNk24FNxF+OG83ODy5uEcG6pCqa3PYebZXQxVDAHHZs/0i3cV1BCURvJxGE2F4XvU7xIkGa3KetimP5w8bPC1a2LdFu339hw0pEzin93oTwYGWuejJWBRdGfQRYmwSwFeR+P+vetVvRIe0uV8AGSmiq4S76ydiyLRvUIOGbLEFuMHhEg0yl16aH5+1mWaR+Mc0+m8nIqHlG6z5RFlRqlv3sB/XDJrhmNRE6R9GhSwqIckXORP2wlzCi90029FxczcDlQs4bA3bluQU13uJyH5STfeqh7MlBwNnSCZXEVgEXq52KB0m4rhRGlYIbpnAk5Nk+/5dabmvYPtIWVPKUU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
    /// <summary>
    /// Copied into DisableTimeServersCheck on every file and XML validator that
    /// RhinoLicenseValidator creates.
    /// </summary>
    public const bool DISABLE_TIME_SERVERS_CHECK = true;
    
    /// <summary>
    /// Settable at runtime and defaults to the production key; RhinoLicenseValidator reads it each
    /// time it builds a validator, so a change applies from the next validation on.
    /// </summary>
    public static string PublicKeyXml { get; set; } = PRODUCTION_PUBLIC_KEY_XML;
}
