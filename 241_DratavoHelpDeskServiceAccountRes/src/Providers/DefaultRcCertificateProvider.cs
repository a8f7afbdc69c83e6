/*
 * Serves remote control certificates by passing each call straight to the injected remote control
 * service. Every method wraps its call in begin and end trace logging. Update and delete also log
 * the affected connection ID at debug level. The only state is the service reference, which the
 * constructor sets once.
 */
namespace Dratavo.HelpDesk.Service.Account.RestApi.Providers
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading.Tasks;
    using Dratavo.HelpDesk.Framework.Core;
    using Dratavo.HelpDesk.Service.Contracts.RemoteControl;
    using ILog = log4net.ILog;
    using LogManager = log4net.LogManager;

    /// <summary>
    /// Provides RCClient Certificates for Remote Control Relay.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Rc", Justification = "Project conventions.")]
    public class DefaultRcCertificateProvider : IRcCertificateProvider
    {
        /// <summary>
        /// The Logger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(DefaultRcCertificateProvider));

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultRcCertificateProvider"/> class.
        /// </summary>
        /// <param name="remoteControlService">Remote Control Service</param>
        public DefaultRcCertificateProvider(IRemoteControlService remoteControlService)
        {
            // Stored as given, with no check; every method below calls through this reference.
            RemoteControlService = remoteControlService;
        }

        /// <summary>
        /// Gets or sets Remote Control Service.
        /// </summary>
        private IRemoteControlService RemoteControlService { get; set; }

        /// <inheritdoc/>
        public async Task UpdateRemoteControlCertificate(RemoteControlCertificateModel certificate)
        {
            Log.TraceBegin();
            await RemoteControlService.UpdateRemoteControlCertificate(certificate);
            // Logged only after the awaited call completes, so if the service throws, neither this
            // message nor TraceEnd is written.
            Log.DebugFormat("Updated/added RC certificate for MC ID {0}", certificate.McId);
            Log.TraceEnd();
        }

        /// <inheritdoc/>
        public async Task<ICollection<RemoteControlCertificateModel>> GetAllRemoteControlCertificates()
        {
            Log.TraceBegin();
            // The collection is returned exactly as the service produced it, with no filtering or
            // copying here.
            var certificateCollection = await RemoteControlService.GetAllCertificates();
            Log.TraceEnd();
            return certificateCollection;
        }

        /// <inheritdoc/>
        public async Task<RemoteControlCertificateModel> GetCertificateByMobiControlConnectionId(int mcConnectionId)
        {
            Log.TraceBegin();
            // The connection ID is passed through unchanged, and the service's result is returned
            // as is.
            var certificate = await RemoteControlService.GetCertificateByMobiControlConnectionId(mcConnectionId);
            Log.TraceEnd();
            return certificate;
        }

        /// <inheritdoc/>
        public async Task DeleteRemoteControlCertificate(int mobiControlConnectionId)
        {
            Log.TraceBegin();
            await RemoteControlService.DeleteRemoteControlCertificate(mobiControlConnectionId);
            // As with update, this appears only once the delete call has finished without an
            // exception.
            Log.DebugFormat("Deleted RC certificate for MC ID {0}", mobiControlConnectionId);
            Log.TraceEnd();
        }
    }
}
