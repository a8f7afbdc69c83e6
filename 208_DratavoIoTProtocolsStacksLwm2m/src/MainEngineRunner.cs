/*
 * Starts and stops the LWM2M manager singleton using connection settings supplied at construction.
 * Run logs the target address and port, then passes the address, port, certificate paths,
 * component ID and DTLS flag to LwManager.Instance.Start. Stop closes the manager held in the
 * field. Both methods log any exception and rethrow it, so the caller still sees the failure.
 */
using System;
using System.Reflection;
using log4net;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    internal class MainEngineRunner
    {
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private LwManager mgr = LwManager.Instance;
        private Parameters startupParms;


        //-------------------------------------------------------------------
        // function declarations

        public MainEngineRunner(Parameters parameters)
        {
            startupParms = parameters;
        }
        public void Run()
        {
            try
            {
                Log.Info(string.Format("Connecting to {0}:{1}", startupParms.Addr, startupParms.Port));
                mgr = LwManager.Instance;
                // Always false here, so Start is never asked to replace a device.
                bool replaceDevice = false;
                mgr.Start(startupParms.Addr, startupParms.Port, startupParms.CertificatePath, startupParms.CaCertificatePath, startupParms.ComponentId, replaceDevice, startupParms.UseDtls);
            }
            catch (Exception ex)
            {
				Log.Error("MainEngineRunner Run: " + ex.Message);
	            // A bare throw keeps the original stack trace after logging.
	            throw;
            }
        }

        public void Stop()
        {
            try
            {
				Log.Info("Protocol stack shutdown. Closing handlers");
                // Uses the field, which its initializer already set, so Stop reaches the manager
                // even if Run never ran.
                mgr.Close();
            }
            catch (Exception ex)
            {
	            Log.Error("MainEngineRunner Stop: " + ex.Message);
	            throw;
            }
        }

        internal class Parameters
        {
            public string Addr { get; set; }
            public string CaCertificatePath { get; set; }
            public string CertificatePath { get; set; }
            public int Port { get; set; }
            public bool UseDtls { get; set; }
            public string ComponentId { get; set; }
        }
    }
}
