/*
 * Seeds the shared state object from the main engine parameters, then hands control to the base
 * runner. Run copies settings into StateObject, resolves the host IP and builds the file store
 * module, so all of it is in place before base.Run starts. Connection handler creation subscribes
 * to boss changes on the management server collection, and Stop removes that subscription before
 * the base shutdown. The transaction engine connection is built from the parameters' certificate
 * settings and gets the same state object.
 */
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Base.Storage;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Base
{
    public abstract class BaseMainEngineRunner<TEngineParams>: BaseEngineRunner where TEngineParams : IMainEngineParameters
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
        protected BaseMainEngineRunner(TEngineParams mainEngineParameters, BaseStateObject stateObject)
        {
            MainEngineParameters = mainEngineParameters;
            StateObject = stateObject;
        }
        protected TEngineParams MainEngineParameters { get; }
        protected BaseStateObject StateObject { get; }


        public override void Run()
        {
            Log.Debug("BaseMainEngineRunner -- Run method called");
            StateObject.ComponentId = MainEngineParameters.ComponentId;
            StateObject.HostIpInfo = NetworkHelper.GetHostIpAddressInfo();
            // Reads HostIpInfo, so it must follow the assignment above; the state keeps both the
            // address object and its text form.
            StateObject.IpAddress = StateObject.HostIpInfo.HostIpAddress.ToString();
            StateObject.FileStoreModule = new FileStoreModule(MainEngineParameters.FileCacheSizeLimitInBytes,
                                                              MainEngineParameters.FileCacheMinSizeInBytes,
                                                              MainEngineParameters.FileCacheMinFreeSystemMemoryInBytes,
                                                              MainEngineParameters.FileStoreHttpClientPoolConnectionLifetimeMinutes,
                                                              MainEngineParameters.FileStoreDownloadTimeoutSeconds);
            StateObject.InstallerPackageDownloadTimeoutSeconds = MainEngineParameters.InstallerPackageDownloadTimeoutSeconds;
            StateObject.TelemetrySettings = MainEngineParameters.TelemetrySettings;
            StateObject.OneTimeInitSettings = MainEngineParameters.OneTimeInitSettings;
            StateObject.MinimumTransportTimeoutInMs = MainEngineParameters.MinimumTransportTimeoutInMs;
            StateObject.MessageExpirationCleanupIntervalSeconds = MainEngineParameters.MessageExpirationCleanupIntervalSeconds;
            // X509Certificate2 loads the CA file from disk here, so a missing or unreadable path
            // throws before base.Run is reached.
            GlobalLogManager.SetLsClientRootCertificate(new X509Certificate2(MainEngineParameters.CaCertificatePath));
            base.Run();
        }
        public override void Stop()
        {
            // Unsubscribing first means no boss-change callback reaches this runner while the base
            // stop is under way.
            MainEngineParameters.ManagementServersCollection.BossChanged -= OnMSBossChanged;
            base.Stop();
        }

        protected override void CreateConnectionHandlers()
        {
            base.CreateConnectionHandlers();
            // Subscribes only after the base handlers exist, which pairs with the removal in Stop.
            MainEngineParameters.ManagementServersCollection.BossChanged += OnMSBossChanged;
        }

        protected override IConnection CreateTEConnection()
        {
            // The connection is given StateObject itself, so it works on the same shared state
            // that Run filled in.
            return new TransactionEngineConnectionNG(MainEngineParameters.ManagementServersCollection,
                MainEngineParameters.PaType,
                MainEngineParameters.CertificatePath,
                MainEngineParameters.CaCertificatePath,
                MainEngineParameters.CertificatePassword,
                MainEngineParameters.ComponentId,
                Common.ComponentType.TransactionEngine,
                StateObject.PaComponentType,
                StateObject);
        }

        /// <summary>
        /// Does nothing here; a derived runner overrides it to act when the collection raises
        /// BossChanged.
        /// </summary>
        protected virtual void OnMSBossChanged(Utilities.PACommon.Connections.ManagementServerInfo newBoss)
        {

        }
    }
}
