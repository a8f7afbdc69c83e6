using Dratavo.CloudLink.Abstractions.Transport;

namespace Dratavo.CloudLink.Abstractions.CertificateManagement
{
    /// <summary>
    /// Represents a factory for creating a new instance of the AdcsManagerRemoteService.
    /// </summary>
    public interface IRemoteAdcsManagerServiceFactory
    {
        /// <summary>
        /// Creates the specified configuration.
        /// </summary>
        /// <param name="transportService">The transport (identity) service.</param>
        IRemoteAdcsManagerService Create(ITransportService transportService);
    }
}
