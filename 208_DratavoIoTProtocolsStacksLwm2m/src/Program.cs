/*
 * Entry point that configures log4net from the application config, builds the engine runner from a
 * Configuration created from args, and then runs either interactively or as a Windows service. In
 * service mode OnStart runs the engine on a new thread and OnStop stops it. In console mode the
 * engine runs on the calling thread, and the process reads lines until the user types exit, then
 * stops the engine.
 */
using System;
using log4net;
using log4net.Config;
using Dratavo.IoT.Common;
using System.ServiceProcess;
using System.Threading;
using System.Reflection;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    class Program : ServiceBase
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static MainEngineRunner mainEngine;
        private static Configuration configuration;

        protected override void OnStart(string[] args)
        {
	        Log.Debug("Service.OnStart() called.");
            // Run goes on its own thread so OnStart returns to the service control manager without
            // waiting for the connection.
            Thread thread = new Thread(mainEngine.Run);
            thread.Start();
        }

        protected override void OnStop()
        {
	        Log.Debug("Service.OnStop() called.");
            mainEngine.Stop();
        }

        static void Main(string[] args)
        {

            XmlConfigurator.Configure();
            configuration = new Configuration(args);
            Log.Debug("---------- Protocol Stack: L2M2M Starting...");
            mainEngine = new MainEngineRunner(new MainEngineRunner.Parameters
            {
                Addr = configuration.Addr,
                Port = configuration.Port,
                CertificatePath = configuration.CertificatePath,
                CaCertificatePath =configuration.CaCertificatePath,
                UseDtls = configuration.UseDtls,
                ComponentId = configuration.ComponentId
            });
            
            // The engine runner must already exist here, because both the service callbacks and
            // RunAsConsole use the static field.
            if (ProgramUtilities.ShouldRunAsConsole())
            {
                RunAsConsole();
            }
            else
            {
                // The ServiceBase instance is disposed once RunAsService returns.
                using (var formsService = new Program())
                {
                    ProgramUtilities.RunAsService(formsService);
                }
            }
            
        }

        private static void RunAsConsole()
        {
            Log.Debug("Will run in non-service mode");
            mainEngine.Run();
            bool run = true;
            while (run)
            {
                string input = Console.ReadLine();
                // The match ignores case and surrounding spaces, so " Exit " also ends the loop.
                if (input != null && "EXIT".Equals(input.ToUpper().Trim()))
                {
                    run = false;
                }
            }
            mainEngine.Stop();
        }
    }
}
