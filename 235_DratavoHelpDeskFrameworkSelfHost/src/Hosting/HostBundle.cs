namespace Dratavo.HelpDesk.Hosting.Startup
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using global::Unity;
    using log4net;
    using Dratavo.HelpDesk.Framework.Core;
    using Dratavo.HelpDesk.Framework.Core.Configuration;
    using Dratavo.HelpDesk.Framework.SelfHost;
    using Dratavo.HelpDesk.Framework.SelfHost.Configuration;

    /// <summary>
    /// The services of one host process: creates the <see cref="ServiceStartup"/> of every entry of the "services"
    /// section, starts them, and stops them when disposed.
    /// </summary>
    public sealed class HostBundle : IHost, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(HostBundle));

        public HostBundle()
            : this(new DefaultConfigurationManager())
        {
        }

        public HostBundle(IConfigurationManager configurationManager)
        {
            Container = new UnityContainer();
            // Registered before any service starts, so services can resolve the configuration and
            // this host.
            Container.RegisterInstance<IConfigurationManager>(configurationManager);
            Container.RegisterInstance<IHost>(this);

            // Names compare ignoring case, so two entries differing only in case make Add throw.
            Services = new Dictionary<string, IServiceHost>(StringComparer.OrdinalIgnoreCase);
            foreach (ServiceConfigSection serviceConfig in configurationManager.GetSection<ServiceConfigCollection>("services").Services)
            {
                // With throwOnError true, an unknown type fails construction. The type needs a
                // public parameterless constructor.
                var service = (IServiceHost)Activator.CreateInstance(Type.GetType(serviceConfig.Type, true));
                // A mismatch throws from the constructor, so no service of this host starts.
                if (!string.Equals(service.Name, serviceConfig.Name, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException("Service entry " + serviceConfig.Name + " names the startup of service " + service.Name);
                }

                Services.Add(service.Name, service);
            }
        }

        public IDictionary<string, IServiceHost> Services { get; private set; }

        public IUnityContainer Container { get; private set; }

        public static void LogVersionInfo()
        {
            // GetEntryAssembly is null when the process wasn't started from a managed executable.
            var assembly = Assembly.GetEntryAssembly() ?? typeof(HostBundle).Assembly;
            Log.InfoFormat("{0} {1}, runtime {2}, {3}", assembly.GetName().Name, assembly.GetName().Version, Environment.Version, Environment.OSVersion);
        }

        /// <summary>
        /// Starts every service; one that fails is logged and left stopped.
        /// </summary>
        public void StartServices()
        {
            Log.TraceBegin();
            // One service failing doesn't stop the others. A failure in StartService also skips
            // that service's PostStartup.
            foreach (var service in Services.Values)
            {
                try
                {
                    service.StartService(Container);
                    service.PostStartup();
                }
                catch (Exception exception)
                {
                    Log.Error("Service " + service.Name + " failed to start.", exception);
                }
            }

            Log.TraceEnd();
        }

        public void Dispose()
        {
            // StopService is called on every service, including ones that failed to start, before
            // the container is disposed.
            foreach (var service in Services.Values)
            {
                service.StopService();
            }

            Container.Dispose();
        }
    }
}
