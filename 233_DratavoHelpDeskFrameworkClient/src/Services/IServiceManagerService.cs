using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Models;

namespace Dratavo.HelpDesk.Framework.Client.Services
{
    /// <summary>
    /// Lists the host's services and stops or starts them by id.
    /// </summary>
    public interface IServiceManagerService : IDisposable
    {
        Task<IEnumerable<ServiceModel>> GetServices();

        Task<ServiceModel> GetService(string id);

        Task StartService(string id);

        Task StopService(string id);
    }
}
