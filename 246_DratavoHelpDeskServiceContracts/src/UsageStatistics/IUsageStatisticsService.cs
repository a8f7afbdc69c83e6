using System;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;

namespace Dratavo.HelpDesk.Service.Contracts.UsageStatistics
{
    /// <summary>
    /// Defines the interface for the Usage Statistics web service.
    /// </summary>
    public interface IUsageStatisticsService : IBasicConnection, IDisposable
    {
        /// <summary>
        /// Overload that carries registration and installation identifiers alongside the raw
        /// payload and its data type.
        /// </summary>
        Task<HttpResponseMessage> PutContent(byte[] dataArray, string dataType, string mcRegistrationCode, string mcInstallationId, string hdInstallationId);
        /// <summary>
        /// Shorter overload that identifies the sender by its installation ID only.
        /// </summary>
        Task<HttpResponseMessage> PutContent(byte[] dataArray, string dataType, string hdInstallationId);
        /// <summary>
        /// Sends already prepared HTTP content.
        /// </summary>
        Task<HttpResponseMessage> PutContent(HttpContent requestContent);
        /// <summary>
        /// Sends the given request to the usage statistics service.
        /// </summary>
        /// <param name="request">The request to send.</param>
        /// <returns>
        /// The <see cref="HttpResponseMessage"/>
        /// </returns>
        Task<HttpResponseMessage> PutContent(HttpRequestMessage request);
    }
}
