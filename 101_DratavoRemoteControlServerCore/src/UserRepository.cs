using System.Collections.Concurrent;
using System.Security.Principal;
using Dratavo.Comm;

namespace Dratavo.RemoteControl.Server.Core;

/// <summary>
/// Stores IPrincipal objects from authenticated client/server for the time of their connection
/// </summary>
public static class UserRepository
{
    /// <summary>
    /// Users
    /// </summary>
    private static readonly ConcurrentDictionary<IConnection, IPrincipal> s_users =
        new ConcurrentDictionary<IConnection, IPrincipal>();

    /// <summary>
    /// Add user after authentication succeeds
    /// </summary>
    /// <param name="connection">connection</param>
    /// <param name="principal">principal</param>
    public static void AddUser(IConnection connection, IPrincipal? principal)
    {
        // TryAdd keeps the first principal; adding again for the same connection is silently
        // ignored.
        s_users.TryAdd(connection, principal);
    }

    /// <summary>
    /// Get user by its connection
    /// </summary>
    /// <param name="connection">connection to the server</param>
    /// <returns>User principal or null if user not registered</returns>
    public static IPrincipal? GetUser(IConnection connection)
    {
        // Returns null both for unregistered connections and for ones stored with a null
        // principal.
        s_users.TryGetValue(connection, out var user);
        return user;
    }

    /// <summary>
    /// Removes user after disconnect
    /// </summary>
    /// <param name="connection">connection</param>
    public static void RemoveUser(IConnection connection)
    {
        // Removing a connection that was never added does nothing, so this can run on every
        // disconnect.
        s_users.TryRemove(connection, out _);
    }
}
