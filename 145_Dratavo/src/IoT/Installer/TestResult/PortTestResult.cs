/*
 * Checks whether a secure client connection can be opened to an address and port, and reports the
 * outcome as a success flag with a resource message. It issues a temporary certificate signed by
 * the imported root and stores it in InstallerConfigs under the matching subject. It then starts a
 * client that trusts that root and verifies the server against the address, waiting up to five
 * seconds for the connection. The client is stopped and disposed on every path.
 */
using CommCommon;
using Serilog;
using Dratavo.Comm.Protocol;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Installer.Properties;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Dratavo.IoT.Installer.TestResult
{
    class PortTestResult
    {
        public PortTestResult(bool success, string message)
        {
            Success = success;
            Message = message;
        }

        internal bool Success { get; set; }
        internal string Message { get; set; }

        static readonly ILogger Log = Serilog.Log.ForContext(typeof(PortTestResult));

        /// <summary>
        /// Connection problems never escape as exceptions. Any exception, including a non-numeric
        /// port rejected by int.Parse, is logged and becomes a failure result.
        /// </summary>
        public static async Task<PortTestResult> TestConnection(string ipAddress, string port, CertificateSubjectName subjectName)
        {
            ConnectClient commClient = null;

            try
            {
                var rootCert = BaseInstallForm.InstallerConfigs.ImportedRootCertificatePfx;
                // The certificate is valid for two years from now, with ipAddress as its name and
                // in its address list, and carries the subject name's text.
                var tempCert = new CertificateUtilities(new CertificateEncryptionUtilities())
                    .GenerateCertificateFromRoot(rootCert, ipAddress, rootCert.SubjectName, DateTimeOffset.UtcNow.AddYears(2),
                                                 new System.Collections.Generic.List<string>() {ipAddress},
                                                 subjectName.ToString());

                // Subjects not listed here still get a certificate for the test, but it is not
                // stored.
                switch (subjectName)
                {
                    case CertificateSubjectName.PA_REST:
                        BaseInstallForm.InstallerConfigs.PARestTempCertPFX = tempCert;
                        break;
                    case CertificateSubjectName.PA_MQTT:
                        BaseInstallForm.InstallerConfigs.PAMqttTempCertPFX = tempCert;
                        break;
                    case CertificateSubjectName.PA_MQTT_RPC:
                        BaseInstallForm.InstallerConfigs.PAMqttRpcTempCertPFX = tempCert;
                        break;
                    case CertificateSubjectName.PA_SNMP:
                        BaseInstallForm.InstallerConfigs.PASnmpTempCertPFX = tempCert;
                        break;
                    case CertificateSubjectName.PA_Onvif:
                        BaseInstallForm.InstallerConfigs.PAOnvifTempCertPFX = tempCert;
                        break;
                }

                var tmpCompID = Guid.NewGuid().ToString();
                // The label combines the server endpoint with a random per-test client id, which
                // also tags the log lines below.
                CertificateHandler certHandler = new($"[Server {ipAddress}:{port}] <- [Client {tmpCompID}]");
                // Adds the imported root as a CA so a server certificate chained to it can pass
                // the address-specific check handed to the client.
                certHandler.AddCACertificate(rootCert);
                MessageFactory.Register(typeof(MessageFromMStoPA), false);
                commClient = new ConnectClient(
                    tempCert,
                    ipAddress,
                    int.Parse(port),
                    "clientId",
                    certHandler.VerifyCertificateSpecifyRemoteAddressCallback(ipAddress),
                    true, rootCert);
                commClient.OnConnectedToServer += endpoint =>
                                                  {
                                                      Log.Information("Connection to {IpAddress} at {Parse} is open! by {TmpCompId}", ipAddress, int.Parse(port), tmpCompID);
                                                  };
                commClient.OnDisconnectedFromServer += endpoint =>
                                                       {
                                                           Log.Error("Socket connection closed by {TmpCompId}", tmpCompID);
                                                       };
                commClient.Start();
                MessageProcessorFactory.GlobalInstance.Register<MessageFromMStoPA>(MyCallback, false);

                Log.Debug("Waiting 5 seconds for client to connect");
                var sw = Stopwatch.StartNew();
                // Polls every 250 ms, giving at most about twenty checks before the five-second
                // limit. It stops early as soon as the client reports it is connected.
                while (sw.ElapsedMilliseconds < 5 * 1000)
                {
                    await Task.Delay(250);
                    if (commClient.IsConnected())
                    {
                        break;
                    }
                }

                // Checked again because the loop can also end on timeout; the throw sends control
                // to the failure path.
                if (!commClient.IsConnected())
                {
                    throw new Exception("could not connect to MS in the allowed time.");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Connection failed with exception");
                return new PortTestResult(false, Resources.Common_ConnectFailed);
            }
            finally
            {
                // Runs on success and on failure, so no client outlives the test.
                commClient?.Stop();
                commClient?.Dispose();
            }

            // Reached only when the client connected within the limit.
            return new PortTestResult(true, Resources.Common_ConnectSuccess);
        }

        /// <summary>
        /// Logs each MessageFromMStoPA it receives and returns true.
        /// </summary>
        private static bool MyCallback(Message message)
        {
            Log.Information("Received message");
            return true;
        }
    }
}
