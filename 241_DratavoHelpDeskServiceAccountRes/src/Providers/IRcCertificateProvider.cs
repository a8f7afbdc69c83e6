namespace Dratavo.HelpDesk.Service.Account.RestApi.Providers
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Dratavo.HelpDesk.Service.Contracts.RemoteControl;

    /// <summary>
    /// Provides RCClient Certificates for Remote Control Relay.
    /// </summary>
    public interface IRcCertificateProvider
    {
        Task UpdateRemoteControlCertificate(RemoteControlCertificateModel certificate);

        Task<ICollection<RemoteControlCertificateModel>> GetAllRemoteControlCertificates();

        /// <summary>
        /// Certificates are keyed by connection id: both lookup and delete take that id, not a
        /// certificate id.
        /// </summary>
        Task<RemoteControlCertificateModel> GetCertificateByMobiControlConnectionId(int mcConnectionId);

        Task DeleteRemoteControlCertificate(int mobiControlConnectionId);
    }
}
