using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.ManagementServer.DataStructures.Certificate;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Services.Actions;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.TransactionEngine.Communication;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.IoT.ManagementServer.Services.Communication
{
    /// <summary>
    /// The communication between the Management Server and Transaction Engine.
    /// Recieves events of protocol adapters, connection state, and subsequently notify browser account.  
    /// Also notify new devices.
    /// </summary>
    public interface ICommunicationService : IDisposable
    {  
        /// <summary>
        /// Starts communication with the Transaction Engine.
        /// </summary>
        Task RunAsync();

        /// <summary>
        /// Handlers get the caller's database context together with each protocol adapter state
        /// message.
        /// </summary>
        void RegisterProtocolAdapterStateEventAsyncListener(ProtocolAdapterStateAsyncHandler_PaMsg handler);
        void UnRegisterProtocolAdapterStateEventAsyncListener(ProtocolAdapterStateAsyncHandler_PaMsg handler);
        /// <summary>
        /// The result callback is optional. When it is omitted, nothing is reported back for the
        /// action.
        /// </summary>
        Task SendMsgToTransactionEngineAsync(IncomingTransactionEngineMessage msg, ActionResultCallback resultCallback = default);
        /// <summary>
        /// Register and unregister must be given the same delegate instance, or the handler stays
        /// subscribed.
        /// </summary>
        void RegisterNewDevicesEventListener(NewDevicesHandler handler);
        void UnRegisterNewDevicesEventListener(NewDevicesHandler handler); 
        
        /// <summary>
        /// Registers a handler which gets sent after the action response returned from protocol but before the PA has been updated.
        /// </summary>
        /// <remarks>Useful for updating device state before PA gets updated on the action performed on a device.</remarks>
        void RegisterActionResponseEventAsyncListener(ActionResponseAsyncHandler handler);
        void UnRegisterActionResponseEventAsyncListener(ActionResponseAsyncHandler handler);

        /// <summary>
        /// Registers a handler which gets sent after the device action response returned from protocol but before the PA has been updated.
        /// </summary>
        /// <remarks>Useful for updating device state before PA gets updated on the action performed on a device.</remarks>
        void RegisterDeviceActionResponseEventAsyncListener(ActionResponseAsyncHandler handler);
        void UnRegisterDeviceActionResponseEventAsyncListener(ActionResponseAsyncHandler handler);

        /// <summary>
        /// Register a protocol adapter health check state event listener
        /// </summary>
        /// <param name="handler">Handler method</param>
        void RegisterProtocolAdapterHealthCheckStateEventListener(ProtocolAdapterHealthCheckStateHandler handler);

        /// <summary>
        /// Unregister a protocol adapter health check state event listener
        /// </summary>
        /// <param name="handler">Handler method</param>
        void UnRegisterProtocolAdapterHealthCheckStateEventListener(ProtocolAdapterHealthCheckStateHandler handler);

        /// <summary>
        /// Subscribes to custom alerts sent by protocol adapters.
        /// </summary>
        void RegisterPACustomAlertEventAsyncListener(PACustomAlertAsyncHandler handler);
        void UnRegisterPACustomAlertEventAsyncListener(PACustomAlertAsyncHandler handler);   

        void RegisterApiRegisteredEventAsyncListener(ApiRegisteredAsyncHandler handler);
        /// <summary>
        /// This listener is synchronous and receives the remote control response.
        /// </summary>
        void RegisterProtocolAdapterRemoteControlEventListener(ProtocolAdapterRemoteControlHandler handler);
        void UnRegisterApiRegisteredEventAsyncListener(ApiRegisteredAsyncHandler handler);

        /// <summary>Registers a handler which gets called when a data file related event occurs.</summary>
        void RegisterDataFileEventListener(DataFileHandler handler);

        /// <summary>Unregisters a handler which no longer wishes to receive data file events.</summary>
        void UnRegisterDataFileEventListener(DataFileHandler handler);

        /// <summary>
        /// Returns the certificates currently known to the communication layer.
        /// </summary>
        List<CertificateData> GetCertificateList();

        /// <summary>
        /// Reconnects protocol adapters using the given CA certificate and server certificate.
        /// </summary>
        void RestartPAConnection(X509Certificate2 caCert, X509Certificate2 cert);

        /// <summary>
        /// Disconnects by the adapter's internal id, not by its database id.
        /// </summary>
        void DisconnectProtocolAdapter(string protocolAdapterInternalId);
    }

    /// <summary>
    /// State messages come with the caller's database context.
    /// </summary>
    public delegate Task ProtocolAdapterStateAsyncHandler_PaMsg(ApplicationDbContext context, ProtocolAdapterState paState);
    public delegate Task NewDevicesHandler(NewDevices newDevices);
    /// <summary>
    /// Synchronous handler, so it cannot await work inside.
    /// </summary>
    public delegate void ProtocolAdapterHealthCheckStateHandler(ApplicationDbContext context, ProtocolAdapterHealthCheckState paCustomAlert);
    public delegate Task PACustomAlertAsyncHandler(ApplicationDbContext context, PACustomAlert paCustomAlert);
    /// <summary>
    /// The data file event comes with the action response it belongs to.
    /// </summary>
    public delegate Task DataFileHandler(ApplicationDbContext context, DataFileMessage dataFileMessage, ActionResponse actionResponse);

    /// <summary>
    /// Synchronous handler for remote control responses.
    /// </summary>
    public delegate void ProtocolAdapterRemoteControlHandler(ApplicationDbContext context, ProtocolAdapterRemoteControlResponse paCustomAlert);
}
