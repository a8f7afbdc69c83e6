/*
 * Extends the framework's basic privacy provider contract with one operation, anonymizing a user
 * by numeric id.
 */
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.RestApi.Providers;

namespace Dratavo.HelpDesk.Service.Privacy.RestApi.Providers
{
    public interface IPrivacyProvider : IBasicPrivacyProvider
    {

        Task<ResultModel> AnonymizeUser(int userId);
    }
}
