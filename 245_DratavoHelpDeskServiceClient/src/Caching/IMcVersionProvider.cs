/*
 * Contract for looking up the cached version of an MC connection by its id.
 */
using System;
using System.Security.Claims;

namespace Dratavo.HelpDesk.Service.Client.Caching
{
    public interface IMcVersionProvider
    {
        Version GetMcVersion(int mcConnectionId, ClaimsIdentity identity, string mcToken);
    }
}
