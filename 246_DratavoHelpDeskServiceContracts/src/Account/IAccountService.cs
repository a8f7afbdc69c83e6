namespace Dratavo.HelpDesk.Service.Contracts.Account
{
    using Dratavo.HelpDesk.Framework.Client.Connection;

    /// <summary>
    /// The account service: the HelpDesk's accounts and their management-server connections.
    /// </summary>
    public interface IAccountService : IBasicConnection
    {
    }
}
