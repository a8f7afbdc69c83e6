/*
 * Declares the link to the transaction engine. Other services subscribe and unsubscribe handlers
 * for each incoming message kind and send messages out, optionally with a result callback. The
 * link also exposes certificate data and can restart or drop protocol adapter connections. Most
 * handlers receive an ApplicationDbContext along with the message.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services.Communication
{
	public interface ICommunicationService : IDisposable
	{
		/// <summary>
		/// Starts the link asynchronously; listeners can be registered through the methods below.
		/// </summary>
		Task RunAsync();

		void RegisterProtocolAdapterStateEventAsyncListener(ProtocolAdapterStateAsyncHandler_PaMsg handler);
		void UnRegisterProtocolAdapterStateEventAsyncListener(ProtocolAdapterStateAsyncHandler_PaMsg handler);
		/// <summary>
		/// The result callback is optional, so a message may be sent without one.
		/// </summary>
		Task SendMsgToTransactionEngineAsync(IncomingTransactionEngineMessage msg, ActionResultCallback resultCallback = null);
		void RegisterNewDevicesEventListener(NewDevicesHandler handler);
		void UnRegisterNewDevicesEventListener(NewDevicesHandler handler);
		void RegisterActionResponseEventAsyncListener(ActionResponseAsyncHandler handler);
		void UnRegisterActionResponseEventAsyncListener(ActionResponseAsyncHandler handler);
		void RegisterDeviceActionResponseEventAsyncListener(ActionResponseAsyncHandler handler);
		void UnRegisterDeviceActionResponseEventAsyncListener(ActionResponseAsyncHandler handler);
		void RegisterPACustomAlertEventAsyncListener(PACustomAlertAsyncHandler handler);
		void UnRegisterPACustomAlertEventAsyncListener(PACustomAlertAsyncHandler handler);
		void RegisterProtocolAdapterHealthCheckStateEventListener(ProtocolAdapterHealthCheckStateHandler handler);
		void UnRegisterProtocolAdapterHealthCheckStateEventListener(ProtocolAdapterHealthCheckStateHandler handler);
		void RegisterApiRegisteredEventAsyncListener(ApiRegisteredAsyncHandler handler);
		/// <summary>
		/// Unlike the other listener kinds, this one has no matching unregister method here.
		/// </summary>
		void RegisterProtocolAdapterRemoteControlEventListener(ProtocolAdapterRemoteControlHandler handler);
		void UnRegisterApiRegisteredEventAsyncListener(ApiRegisteredAsyncHandler handler);
		void RegisterDataFileEventListener(DataFileHandler handler);
		void UnRegisterDataFileEventListener(DataFileHandler handler);
		List<CertificateData> GetCertificateList();
		/// <summary>
		/// Takes the CA certificate and the certificate used for adapter connections.
		/// </summary>
		void RestartPAConnection(X509Certificate2 caCert, X509Certificate2 cert);
		void DisconnectProtocolAdapter(string protocolAdapterInternalId);
	}

	/// <summary>
	/// This handler kind is the only one that receives no database context.
	/// </summary>
	public delegate Task NewDevicesHandler(NewDevices newDevices);

	public delegate Task ActionResponseAsyncHandler(ApplicationDbContext context, ActionResponse actionResponse);

	public delegate Task PACustomAlertAsyncHandler(ApplicationDbContext context, PACustomAlert paCustomAlert);

	public delegate Task ProtocolAdapterStateAsyncHandler_PaMsg(ApplicationDbContext context, ProtocolAdapterState paState);

	/// <summary>
	/// This delegate and the remote control handler below return void, so their listeners run
	/// synchronously.
	/// </summary>
	public delegate void ProtocolAdapterHealthCheckStateHandler(ApplicationDbContext context, ProtocolAdapterHealthCheckState paCustomAlert);

	public delegate Task ApiRegisteredAsyncHandler(ApplicationDbContext context, ApiRegistered apiRegistered);

	public delegate void ProtocolAdapterRemoteControlHandler(ApplicationDbContext context, ProtocolAdapterRemoteControlResponse paCustomAlert);

	/// <summary>
	/// Receives the data file message along with an action response.
	/// </summary>
	public delegate Task DataFileHandler(ApplicationDbContext context, DataFileMessage dataFileMessage, ActionResponse actionResponse);
}
