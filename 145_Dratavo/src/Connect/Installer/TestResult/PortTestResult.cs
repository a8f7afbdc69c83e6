/*
 * Checks whether an endpoint accepts a client connection trusted through the imported root
 * certificate. TestConnection issues a client certificate from that root for the given IP and
 * stores it in InstallerConfigs under the slot matching the subject name. It then starts a
 * ConnectClient and polls up to five seconds for a connection. The client is stopped and disposed
 * in every case, and the outcome is returned as a flag plus a resource message.
 */
using CommCommon;

using System;
using System.Diagnostics;
using System.Threading.Tasks;

using Serilog;

using Dratavo.Comm.Protocol;
using Message = Dratavo.Comm.Protocol.Message;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Installer.Properties;

namespace Dratavo.Connect.Installer.TestResult;

internal class PortTestResult
{
	public PortTestResult(bool success, string message)
	{
		this.Success = success;
		this.Message = message;
	}

	internal bool Success { get; set; }
	internal string Message { get; set; }
	private static readonly ILogger Log = Serilog.Log.ForContext(typeof(PortTestResult));
	/// <summary>
	/// Requires InstallerConfigs.ImportedRootCertificatePfx to be set. A non-numeric port throws
	/// inside the try block and yields a failure result rather than an exception.
	/// </summary>
	public static async Task<PortTestResult> TestConnection(string ipAddress, string port, CertificateSubjectName subjectName)
	{
		ConnectClient commClient = null;
		try
		{
			var rootCertificate = BaseInstallForm.InstallerConfigs.ImportedRootCertificatePfx;
			// Valid for two years, with the IP address as the only alternative name.
			var cert = new CertificateUtilities(new CertificateEncryptionUtilities()).GenerateCertificateFromRoot(
				rootCertificate,
				ipAddress,
				rootCertificate.SubjectName,
				DateTimeOffset.UtcNow.AddYears(2),
				new() { ipAddress },
				subjectName.ToString());
			// Subject names without a case still get a certificate for this test, but it is not
			// stored.
			switch (subjectName)
			{
				case CertificateSubjectName.SOTICONNECTPARest:
					BaseInstallForm.InstallerConfigs.PARestTempCertPFX = cert;
					break;
				case CertificateSubjectName.SOTICONNECTPAMqtt:
					BaseInstallForm.InstallerConfigs.PAMqttTempCertPFX = cert;
					break;
				case CertificateSubjectName.SOTICONNECTPAMqttRpc:
					BaseInstallForm.InstallerConfigs.PAMqttRpcTempCertPFX = cert;
					break;
				case CertificateSubjectName.SOTICONNECTPASnmp:
					BaseInstallForm.InstallerConfigs.PASnmpTempCertPFX = cert;
					break;
				case CertificateSubjectName.SOTICONNECTPAOnvif:
					BaseInstallForm.InstallerConfigs.PAOnvifTempCertPFX = cert;
					break;
				default:
					break;
			}

			// The random id only labels the handler description and log lines.
			var tmpCompID = Guid.NewGuid().ToString();
			var certificateHandler = new CertificateHandler($"[Server {ipAddress}:{port}] <- [Client {tmpCompID}]");
			certificateHandler.AddCACertificate(rootCertificate);
			//ensure message factory is ready to receive an invite
			MessageFactory.Register<MessageFromServer>();
			// The server certificate is checked by a handler that trusts the root, for the given
			// IP address.
			commClient = new ConnectClient(cert, ipAddress, int.Parse(port), "clientId", certificateHandler.VerifyCertificateSpecifyRemoteAddressCallback(ipAddress), true, rootCertificate);

			commClient.OnConnectedToServer += (string hostport, ICommConnection connection) =>
			{
				Log.Information("Connection to {IpAddress} at {Parse} is open! by {TmpCompId}", ipAddress, int.Parse(port), tmpCompID);
			};
			commClient.OnDisconnectedFromServer += (string hostport, string endpoint) =>
			{
				Log.Error("Socket connection closed by {TmpCompId}", tmpCompID);
			};
			commClient.Start();
			MessageProcessorFactory.GlobalInstance.Register<MessageFromServer>(MyCallback);

			Log.Debug("Waiting 5 seconds for client to connect");
			var sw = Stopwatch.StartNew();
			// Checks every 250 ms, so there are about 20 checks at most, and it stops as soon as
			// the client reports connected.
			while (sw.ElapsedMilliseconds < 5000)
			{
				await Task.Delay(250);
				if (commClient.IsConnected())
					break;
			}
			// A timeout is turned into an exception so it takes the same failure path as
			// connection errors.
			if (!commClient.IsConnected())
				throw new Exception("could not connect to MS in the allowed time.");
		}
		catch (Exception exception)
		{
			Log.Error(exception, "Connection failed with exception");
			return new PortTestResult(false, Resources.Common_ConnectFailed);
		}
		finally
		{
			// Runs on both success and failure, before the success result is returned.
			commClient?.Stop();
			commClient?.Dispose();
		}

		return new PortTestResult(true, Resources.Common_ConnectSuccess);
	}

	private static bool MyCallback(Message message)
	{
		Log.Information("Received message");
		return true;
	}

}
