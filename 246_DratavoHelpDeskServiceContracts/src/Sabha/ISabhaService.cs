/*
 * Asynchronously loads Sabha connection credentials and Sabha settings, and implementations are
 * disposable.
 */
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;

namespace Dratavo.HelpDesk.Service.Contracts.Sabha
{
    public interface ISabhaService : IBasicConnection, System.IDisposable
    {
        Task<SabhaConnectionConfig> GetConnectionAsync();
        Task<SabhaConfig> GetConfigAsync();
    }
}
