/*
 * Hosts the help desk services in a console process: sets up log4net, starts the services in a
 * HostBundle, and keeps them running until a line is read from standard input, after which the
 * bundle is disposed.
 */
namespace Dratavo.HelpDesk.Hosting.Console
{
    using System;
    using System.Configuration;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using Framework.Core;
    using log4net;
    using log4net.Config;
    using Startup;

    [ExcludeFromCodeCoverage]
    internal class Program
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Program));

        internal static void Main()
        {
            // Subscribed first so that exceptions thrown during setup or startup are still logged.
            AppDomain.CurrentDomain.UnhandledException += UnhandledException;

            // ConfigureAndWatch also reloads logging settings whenever this file changes.
            XmlConfigurator.ConfigureAndWatch(new FileInfo(ConfigurationManager.AppSettings["LogConfigFile"]));
            LogExtensions.TraceBegin(Log);
            HostBundle.LogVersionInfo();

            Log.Info("Starting service hosting");
            using (var hostBundle = new HostBundle())
            {
                hostBundle.StartServices();
                // Blocks until Enter; leaving the using block then disposes the bundle.
                Console.ReadLine();
            }

            LogExtensions.TraceEnd(Log);
        }

        private static void UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            Log.Error("An unexpected error occurred.", (Exception)args.ExceptionObject);
            Log.ErrorFormat("Runtime Terminating: {0}.", args.IsTerminating);
        }
    }
}
