/*
 * Handles the event raised when a protocol instance's API registers with a protocol adapter. Run
 * adds ProcessApiRegisteredAsync as a listener on the communication service, and Dispose removes
 * it again. Each message is first checked against the known adapters and protocols and then passed
 * to the state processor. A browser notification follows when that processor returns an instance.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services.Communication
{
    public class ApiRegisteredProcessorService : IApiRegisteredProcessorService, IDisposable
    {
        /// <summary>
        /// Serilog logger tagged with this class as its source context.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);

        #region Properties

        private IProtocolsDatabaseService ProtocolsDatabaseService { get; }

        private IProtocolAdaptersService ProtocolAdaptersService { get; }

        private IBrowserNotificationService BrowserNotificationService { get; }

        private ICommunicationService CommunicationService { get; }

        private IProtocolAdapterStateProcessorService ProtocolAdapterStateProcessorService { get; }

        #endregion //Properties

        #region Lifetime

        public ApiRegisteredProcessorService(IProtocolsDatabaseService protocolsDatabaseService,
                                             IProtocolAdaptersService protocolAdaptersService,
                                             IBrowserNotificationService browserNotificationService,
                                             ICommunicationService communicationService,
                                             IProtocolAdapterStateProcessorService protocolAdapterStateProcessorService)
        {
            ProtocolsDatabaseService = protocolsDatabaseService;
            ProtocolAdaptersService = protocolAdaptersService;
            BrowserNotificationService = browserNotificationService;
            ProtocolAdapterStateProcessorService = protocolAdapterStateProcessorService;
            CommunicationService = communicationService;
        }

        public void Run()
        {
            // The same method group is passed to the unregister call in Dispose, which lets that
            // call find and remove this listener.
            CommunicationService.RegisterApiRegisteredEventAsyncListener(ProcessApiRegisteredAsync);
        }

        public void Dispose()
        {
            CommunicationService.UnRegisterApiRegisteredEventAsyncListener(ProcessApiRegisteredAsync);
        }

        #endregion //Lifetime

        #region IApiRegisteredProcessorService Interface

        public async Task ProcessApiRegisteredAsync(ApplicationDbContext context, ApiRegistered apiRegistered)
        {
            Log.Debug("Processing ApiRegistered message {ApiRegistered}", apiRegistered);

            // Both lookups happen before either result is checked, so a missing protocol is
            // reported only when the adapter exists.
            var protocolAdapter = ProtocolAdaptersService.GetProtocolAdapterByInternalId(apiRegistered.ProtocolAdapterInternalId);
            var protocol = ProtocolAdaptersService.GetProtocolByInternalId(apiRegistered.ProtocolInternalId);

            // Each failed check logs an error and drops the message. Nothing is written, and no
            // notification is sent.
            if (protocolAdapter is null)
            {
                Log.Error("Didn't find protocol adapter with internal Id {ApiRegisteredProtocolAdapterInternalId}", apiRegistered.ProtocolAdapterInternalId);
                return;
            }

            if (protocol is null)
            {
                Log.Error("Didn't find protocol with internal Id {ApiRegisteredProtocolInternalId}", apiRegistered.ProtocolInternalId);
                return;
            }

            // Only null or empty addresses are rejected here; an address made only of whitespace
            // passes this check.
            if (string.IsNullOrEmpty(apiRegistered.ProtocolInstanceAddress))
            {
                Log.Error("Empty ProtocolInstanceAddress");
                return;
            }

            var newProtocolInstance = await ProtocolAdapterStateProcessorService
                                          .ProcessApiRegisteredAsync(context, apiRegistered, protocolAdapter, protocol)
                                          .ConfigureAwait(false);
            // The state processor returns the protocol instance or null. The browser is notified
            // only when an instance comes back, and the notification carries the adapter, protocol
            // and instance names.
            if (newProtocolInstance is not null)
            {
                BrowserNotificationService.SendApiRegisteredNotification(protocolAdapter?.Name, protocol?.Name, newProtocolInstance?.Name);
            }
        }

        #endregion //IApiRegisteredProcessorService Interface
    }
}
