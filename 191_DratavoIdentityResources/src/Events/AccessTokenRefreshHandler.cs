namespace Dratavo.Identity.Resources.Events;

/// <summary>
/// Called when a request meets a 401; the subscriber writes the new access token through the ref argument.
/// </summary>
public delegate void TokenExpiredEventHandler(ref string accessToken);

/// <summary>
/// Carries the token-expired event from the request handlers to the resource manager that owns the token.
/// </summary>
public class AccessTokenRefreshHandler
{
    public event TokenExpiredEventHandler OnTokenExpired;

    public void RaiseTokenExpiredEvent(ref string accessToken)
    {
        OnTokenExpired?.Invoke(ref accessToken);
    }
}
