/*
 * Declares asynchronous export, import and regeneration of keys, each returning an
 * RsaKeyResponseModel; implementations must also provide IBasicConnection and be disposable.
 */
using System;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Framework.Client.Models;
using System.Threading.Tasks;

namespace Dratavo.HelpDesk.Framework.Client.Services
{
    public interface IKeysService : IBasicConnection, IDisposable
    {
        /// <summary>
        /// Export is the only operation that names a host.
        /// </summary>
        Task<RsaKeyResponseModel> ExportKeysAsync(KeyExportModel keyExportModel);
        Task<RsaKeyResponseModel> ImportKeysAsync();
        Task<RsaKeyResponseModel> RegenerateKeysAsync(bool forceRegenerate);
    }
}
