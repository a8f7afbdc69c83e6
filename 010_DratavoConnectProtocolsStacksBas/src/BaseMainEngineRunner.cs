/*
 * Base runner for the main engine. It copies configuration from the engine parameters into the
 * shared state object and opens a connection to the transaction engine and, under conditions, one
 * to the print server. The constructor fixes the adapter purpose, and RunAsync fills the state
 * before handing over to the base run. CreateConnectionHandlers subscribes to boss changes on the
 * server collection, and Stop unsubscribes the same handler.
 */
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.FeatureManagement;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.Storage;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Stacks.Base
{
    public abstract class BaseMainEngineRunner<TEngineParams> : BaseEngineRunner where TEngineParams : IMainEngineParameters
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        protected TEngineParams MainEngineParameters { get; }
        protected BaseStateObject StateObject { get; }
        protected IFeatureManagerSnapshot FeatureManagerSnapshot { get; }

        protected BaseMainEngineRunner(TEngineParams mainEngineParameters, BaseStateObject stateObject, IFeatureManagerSnapshot featureManager)
        {
            MainEngineParameters = mainEngineParameters;
            StateObject = stateObject;
            FeatureManagerSnapshot = featureManager;

            // Runs in the constructor, so PaPurpose is set before RunAsync and before
            // TryCreatePsConnection reads it.
            AssignProtocolAdapterPurpose();
        }

        public override async Task RunAsync()
        {
            Log.Debug("BaseMainEngineRunner -- Run method called");

            // All state is filled in before base.RunAsync is awaited, so the base run starts with
            // these values in place.
            StateObject.ComponentId = MainEngineParameters.ComponentId;
            // get the IP address of the current machine
            StateObject.HostIpInfo = NetworkHelper.GetHostIpAddressInfo();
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
            StateObject.FeatureManagerSnapshot = FeatureManagerSnapshot;
            // The flag is read once per run. TryCreatePsConnection uses this stored value, not a
            // fresh lookup.
            StateObject.DirectPrintFeatureEnabled = await FeatureManagerSnapshot.IsEnabledAsync("DirectPrint");

            // The CA certificate is loaded from a file path. If the file is missing or unreadable,
            // X509Certificate2 throws here and base.RunAsync is never reached.
            GlobalLogManager.SetLsClientRootCertificate(new X509Certificate2(MainEngineParameters.CaCertificatePath));

            await base.RunAsync();
        }

        public override void Stop()
        {
            // The same method group is removed here as was added in CreateConnectionHandlers.
            // Because a handler is added on each call, every call there needs a matching Stop.
            MainEngineParameters.ServersCollection.BossChanged -= OnMSBossChanged;
            base.Stop();
        }

        protected override void CreateConnectionHandlers()
        {
            base.CreateConnectionHandlers();
            MainEngineParameters.ServersCollection.BossChanged += OnMSBossChanged;
        }

        protected override IConnection CreateTEConnection()
        {
            var serverOption = new ServerConnectionOptions(MainEngineParameters.ServersCollection, MainEngineParameters.PaType, MainEngineParameters.CertificatePath,
                MainEngineParameters.CaCertificatePath, MainEngineParameters.CertificatePassword, MainEngineParameters.ComponentId, ComponentType.ManagementServer, StateObject.PaComponentType, ConnectionType.TransactionEngine, StateObject);

            return new TransactionEngineConnectionNG(serverOption);
        }

        protected override bool TryCreatePsConnection(out IConnection connection)
        {
            // A print server connection is created only when the DirectPrint feature is on and the
            // purpose is DirectPrint. In every other case the caller gets null and false.
            if (!StateObject.DirectPrintFeatureEnabled || StateObject.PaPurpose != ProtocolAdapterPurpose.DirectPrint)
            {
                connection = null;
                return false;
            }

            var serverOption = new ServerConnectionOptions(MainEngineParameters.PrintServersCollection, MainEngineParameters.PaType, MainEngineParameters.CertificatePath,
                MainEngineParameters.CaCertificatePath, MainEngineParameters.CertificatePassword, MainEngineParameters.ComponentId, ComponentType.PrintServer, StateObject.PaComponentType, ConnectionType.PrintServer, StateObject);

            connection = new PrintServerConnection(serverOption);
            return true;
        }

        /// <summary>
        /// Empty hook for subclasses. It runs on each BossChanged event once
        /// CreateConnectionHandlers has subscribed it.
        /// </summary>
        protected virtual void OnMSBossChanged(ServerInfo newBoss)
        {
        }

        private void AssignProtocolAdapterPurpose()
        {
            // The parse ignores case, so "directprint" maps to DirectPrint. A null or unrecognised
            // value falls back to DeviceManagement.
            StateObject.PaPurpose = System.Enum.TryParse(MainEngineParameters.PaPurpose, true, out ProtocolAdapterPurpose paPurpose) ? paPurpose : ProtocolAdapterPurpose.DeviceManagement;
            Log.Info($"This PA purpose is {StateObject.PaPurpose}");
        }
    }
}
