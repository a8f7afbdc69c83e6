namespace Dratavo.HelpDesk.Service.Contracts.Privacy
{
    using System.Threading.Tasks;
    using Dratavo.HelpDesk.Framework.Client.Connection;
    using Dratavo.HelpDesk.Framework.Client.Models;

    /// <summary>
    /// The privacy service: anonymizes users and purges tickets across the services.
    /// </summary>
    public interface IPrivacyService : IBasicConnection
    {
        Task<ResultModel> AnonymizeUser(int userId);
    }
}
