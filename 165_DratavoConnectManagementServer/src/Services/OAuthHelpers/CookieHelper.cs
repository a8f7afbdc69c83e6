/*
 * Writes and removes the HttpOnly, Secure, SameSite=Strict cookie that carries a JWT, scoped to
 * the request's host and the root path.
 */
using Microsoft.AspNetCore.Http;

namespace Dratavo.Connect.ManagementServer.Services.OAuthHelpers;
internal static class CookieHelper
{
  public const string TokenName = "connecttoken";

  /// <summary>
  /// Sets the token cookie; it expires 5 minutes plus the given delay from now.
  /// </summary>
  public static void SetTokenCookie(HttpResponse httpResponse, HttpRequest httpRequest, string jwtToken, int expirationDelaySeconds)
  {
    // With a delay of 60 seconds the cookie expires 360 seconds from now, and a negative delay
    // makes the lifetime shorter.
    var expiresAt = DateTimeOffset.UtcNow.AddSeconds(300 + expirationDelaySeconds);

    var cookieOptions = new CookieOptions
    {
      Domain = httpRequest.Host.Host,
      Path = "/",
      Expires = expiresAt,
      SameSite = SameSiteMode.Strict,
      Secure = true,
      HttpOnly = true
    };

    httpResponse.Cookies.Append(TokenName, jwtToken, cookieOptions);
  }

  public static void ClearTokenCookie(HttpResponse httpResponse, HttpRequest httpRequest)
  {
    var cookieOptions = new CookieOptions
    {
      Domain = httpRequest.Host.Host,
      Path = "/"
    };

    // Domain and path repeat the values used when the cookie was set, because a browser only
    // removes a cookie whose domain and path match.
    httpResponse.Cookies.Delete(TokenName, cookieOptions);
  }
}
