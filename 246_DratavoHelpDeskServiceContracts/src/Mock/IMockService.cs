namespace Dratavo.HelpDesk.Service.Contracts.Mock
{
    using Dratavo.HelpDesk.Framework.Client.Connection;

    /// <summary>
    /// A stand-in service client; privacy operations skip it.
    /// </summary>
    public interface IMockService : IBasicConnection
    {
    }
}
