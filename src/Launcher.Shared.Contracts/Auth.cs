/*
 * Records carried between client and server for registration, login and token refresh. Each
 * response wraps a token pair and can also carry the server clock with a tolerance in seconds.
 */
namespace Launcher.Shared.Contracts;

public sealed record RegisterRequest(string Email, string Password);
public sealed record LoginRequest(string Email, string Password);
public sealed record TokenPairDto(string AccessToken, string RefreshToken, DateTimeOffset ExpiresAtUtc);
public sealed record RefreshTokenRequest(string RefreshToken);

public sealed record ServerTimeDto(DateTimeOffset UtcNow, int ToleranceSeconds);

/// <summary>
/// ServerTime defaults to null, so a response can be built from tokens alone.
/// </summary>
public sealed record LoginResponse(TokenPairDto Tokens, ServerTimeDto? ServerTime = null);
public sealed record RegisterResponse(TokenPairDto Tokens, ServerTimeDto? ServerTime = null);
public sealed record RefreshTokenResponse(TokenPairDto Tokens, ServerTimeDto? ServerTime = null);
