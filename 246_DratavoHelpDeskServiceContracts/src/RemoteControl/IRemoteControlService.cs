namespace Dratavo.HelpDesk.Service.Contracts.RemoteControl
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Dratavo.HelpDesk.Framework.Client.Connection;

    /// <summary>
    /// The remote-control service: the remote-control certificates of the MC connections.
    /// </summary>
    public interface IRemoteControlService : IBasicConnection
    {
        /// <summary>
        /// There is no return value, so callers learn of a failure only through the task.
        /// </summary>
        Task UpdateRemoteControlCertificate(RemoteControlCertificateModel certificate);

        Task<ICollection<RemoteControlCertificateModel>> GetAllCertificates();

        /// <summary>
        /// The lookup and the delete both take the connection id as an int, under different
        /// parameter names.
        /// </summary>
        Task<RemoteControlCertificateModel> GetCertificateByMobiControlConnectionId(int mcConnectionId);

        Task DeleteRemoteControlCertificate(int mobiControlConnectionId);
    }
}
