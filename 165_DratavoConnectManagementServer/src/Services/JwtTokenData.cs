namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Contains the result of reading a generic JWT.
/// </summary>
/// <param name="Claims">Provided claims</param>
/// <param name="IsValid">Whether valid or not</param>
/// <param name="Exception">Token validation exception (if any)</param>
/// <param name="Expiration">Expiration (if available)</param>
public record JwtTokenData(IDictionary<string, object> Claims, bool IsValid, Exception Exception, DateTime? Expiration);
