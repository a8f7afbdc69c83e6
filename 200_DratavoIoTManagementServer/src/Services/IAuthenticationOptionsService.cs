/*
 * Declares reading and changing authentication options as async calls that each take the caller's
 * ApplicationDbContext.
 */
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services;

public interface IAuthenticationOptionsService
{
    Task ChangeAuthenticationOptionsAsync(ApplicationDbContext context, AuthenticationOptionsView options);

    Task<AuthenticationOptionsView> GetAuthenticationOptionsAsyn(ApplicationDbContext context);
}
