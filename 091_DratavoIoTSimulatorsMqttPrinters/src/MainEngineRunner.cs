/*
 * Drives the printer simulator's lifecycle: Run builds an MqttPrintersManager from the startup
 * configuration, initialises it and starts it, and Stop later stops that same manager. Both
 * methods log any exception and rethrow it to the caller.
 */
using Dratavo.IoT.Simulators.Mqtt.Printers.Helpers;
using System;
using System.Reflection;

namespace Dratavo.IoT.Simulators.Mqtt.Printers
{
    internal class MainEngineRunner
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Configuration startupParms;
        /// <summary>
        /// Assigned only in Run, so Stop must follow Run or manager is still null.
        /// </summary>
        private MqttPrintersManager manager;

        public MainEngineRunner(Configuration parameters)
        {
            startupParms = parameters;
        }

        public void Run()
        {
            try
            {
                Log.Info("Simulator manager starting with server address " + startupParms.Addr);
                manager = new MqttPrintersManager(startupParms);
                manager.Init();

                // A false result from Start becomes an exception, so the catch below logs it and
                // the caller sees the failure.
                if (!manager.Start())
                {
                    throw new InvalidOperationException("Startup failed.");
                }
            }
            catch (Exception ex)
            {
                Log.Error("MainEngineRunner Run: " + ex.Message);
                // A bare throw keeps the original stack trace.
                throw;
            }
        }

        public void Stop()
        {
            try
            {
                Log.Info("Simulator shutdown. Stopping printer clients.");
                manager.Stop();
            }
            catch (Exception ex)
            {
                Log.Error("MainEngineRunner Stop: " + ex.Message);
                throw;
            }
        }
    }
}
