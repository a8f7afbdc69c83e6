/*
 * Reads and changes the authentication options view; both methods take an ApplicationDbContext
 * that the caller supplies on each call.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities;
using System.Threading.Tasks;


namespace Dratavo.Connect.ManagementServer.Services;

public interface IAuthenticationOptionsService
{
    Task ChangeAuthenticationOptionsAsync(ApplicationDbContext context, AuthenticationOptionsView options);
    Task<AuthenticationOptionsView> GetAuthenticationOptionsAsyn(ApplicationDbContext context);
}
