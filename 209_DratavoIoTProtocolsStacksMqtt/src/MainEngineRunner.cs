/*
 * Starts and stops the MQTT protocol stack. Run builds an MqttHandler and a WSConnection around
 * the shared PAObject singleton, links each as the other's message target, then initialises and
 * starts them. Stop closes the connection first and then the handler.
 */
using System;
using System.Reflection;
using log4net;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt
{
    class MainEngineRunner
	{
        /// <summary>
        /// Holds the startup values that Run reads; Addr and Port also form the connect instance
        /// id.
        /// </summary>
        internal class Parameters
        {
            public string Addr { get; set; }
            public string CaCertificatePath { get; set; }
            public string CertificatePath { get; set; }
            public string CertificatePassword { get; set; }
            public string CertificatePasswordCa { get; set; }
            public int Port { get; set; }
            public string PaType { get; set; }
            public string ComponentId { get; set; }
            public bool UseConnectInstanceId { get ; set ; }
        }

        private readonly Parameters startupParms;

        private IHandler connHandler;
        private MessageHandler handler;

        public MainEngineRunner(Parameters parameters)
        {
            this.startupParms = parameters;
        }

        public void Run()
        {
            try
            {
                Log.Info($"PSP handler connecting to {this.startupParms.Addr}");

                this.handler = new MqttHandler(PAObject.Instance);
                PAObject.Instance.ComponentId = startupParms.ComponentId;
                if (startupParms.UseConnectInstanceId)
                {
                    // The instance id is the address and port joined by a colon; for example, Addr
                    // "server" and Port 4649 give "server:4649".
                    PAObject.Instance.SetConnectInstanceId($"{startupParms.Addr}:{startupParms.Port}");
                }
                // Init runs after ComponentId and the optional instance id have been set on the
                // PAObject that the handler was given.
                this.handler.Init();

                this.connHandler = new WSConnection(startupParms.Addr,
                    startupParms.Port,
                    startupParms.PaType,
                    startupParms.CertificatePath,
                    startupParms.CaCertificatePath,
                    startupParms.CertificatePassword,
                    startupParms.CertificatePasswordCa,
                    startupParms.ComponentId,
                    ComponentType.PaMqtt, ComponentType.Asm, PAObject.Instance);
                // The links run both ways: the connection passes server messages to the MQTT
                // handler, and the handler's replies go back through the connection via
                // ConnectionHandler.
                this.connHandler.SetMsgHandler(handler);
                this.handler.SetMsgHandler(connHandler);

                this.connHandler.Init();
                
                // Both handlers are wired and initialised before either one is started, so neither
                // starts without a target for its messages.
                this.handler.Start();
                this.connHandler.Start();
            }
            catch (Exception ex)
            {
                // Failures are logged with only the exception message and then rethrown unchanged
                // to the caller.
                Log.Error("MainEngineRunner Run: " + ex.Message);
                throw;
            }
        }

        public void Stop()
        {
            try
            {
              Log.Info("Protocol stack shutdown. Closing handlers");
              this.connHandler.Close();
              this.handler.Close();
            }
            catch (Exception ex)
            {
                Log.Error("MainEngineRunner Stop: " + ex.Message);
                throw;
            }
        }

		static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
