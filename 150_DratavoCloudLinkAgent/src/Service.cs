using System;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;
using System.IO;

using Unity;

using Dratavo.CloudLink.Agent.Properties;
using Dratavo.CloudLink.Contracts;
using Dratavo.CloudLink.Services;
using Dratavo.CloudLink.Services.Api.Utils;
using Dratavo.CloudLink.Contracts.Configuration;
using Dratavo.CloudLink.Abstractions.LegacyContracts.Configuration;
using Dratavo.CloudLink.Services.Configuration;
using Dratavo.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Dratavo.CloudLink.Services.Api;
using System.Globalization;
using CommonServiceLocator;
using System.Web.Http.Dependencies;

namespace Dratavo.CloudLink.Agent
{
    /// <summary>
    /// Hosts every enabled WCF service from the "agent.host" section plus one Web API host. Runs as
    /// a console app when started interactively.
    /// </summary>
    public class Service : ServiceBase
    {
        private readonly List<ServiceHost> _serviceHosts = new List<ServiceHost>();
        private CloudLinkApiServiceHost _webApiServiceHost;
        /// <summary>
        /// Stays null until IoC setup succeeds; Main's catch checks this before tracing.
        /// </summary>
        private static IProgramTrace _trace;
        private IContainer components;

        public Service()
        {
            InitializeComponent();
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Does not need to be done here")]
        public static void Main(string[] arguments)
        {
            // Allows TLS 1.0, 1.1 and 1.2 for outgoing connections. It is set before anything else
            // runs so every later connection uses it.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // Any failure while starting, interactive or not, ends the process with exit code -1.
            try
            {
                //Add a handler to catch unhandled exceptions
                AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

                // Initialize AutoMapper for agentic services
                AgentAutoMapperInitialization.Initialize();

                // IoC setup.
                InversionOfControlContainer.Setup();

                // Retrieve an instance of the trace service.
                _trace = ServiceLocator.Current.GetInstance<IProgramTrace>();

                // Write to trace.
                _trace.Write(TraceLevel.Important, "CloudLink", Resources.StartingServices1);
                // The same start message goes to both the "CloudLink" and "UserActivity"
                // categories.
                _trace.Write(TraceLevel.Important, "UserActivity", Resources.StartingServices1);

                Service service = new Service();

                // ServiceBase.Run only works under the service control manager, so a console run
                // calls OnStart and OnStop directly.
                if (Environment.UserInteractive || Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    service.OnStart(arguments);
                    Console.WriteLine(Resources.PressEnterToTerminate);
                    Console.ReadLine();
                    service.OnStop();
                }
                else
                {
                    // Blocks until the service control manager stops the service.
                    ServiceBase.Run(service);
                }
            }
            catch (Exception exception)
            {
                // If the trace has not been initialized already, then we won't have been able to use it for
                // diagnostic information. This will happen if the IoC setup above fails and hence the trace
                // cannot be initialized.
                if (_trace != null)
                {
                    // Write to trace.
                    _trace.Write(TraceLevel.Error, "CloudLink", Resources.FailedToStart);
                    _trace.WriteException(TraceLevel.Error, "CloudLink", exception);
                }

                // If we are being run interactively (probably from the command line), then write 
                // the error to the console.
                if (Environment.UserInteractive || Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    // Prints the outermost exception first, then each inner one.
                    while (exception != null)
                    {
                        Console.WriteLine(Resources.ErrorMessage, exception.Message);
                        Console.WriteLine(exception.StackTrace);
                        exception = exception.InnerException;
                    }

                    Console.WriteLine(Resources.PressEnter);
                    Console.ReadLine();
                }

                // Crash the process to prevent operation into an unknow state.
                // https://msdn.microsoft.com/en-us/library/windows/desktop/ms683190(v=vs.85).aspx
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// If any host fails to open, the hosts already opened are torn down. The exception is then
        /// rethrown so the start is reported as failed.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                StartServices();
            }
            catch
            {
                StopServices();
                throw;
            }
        }

        protected override void OnStop()
        {
            StopServices();
        }

        /// <summary>
        /// Catches unhandled exceptions and writes them to a log file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            //Type cast the unhandlded exception to its base
            Exception ex = e.ExceptionObject as Exception;
            // ExceptionObject need not be an Exception; in that case nothing is written.
            if (ex != null)
            {
                //Use the common log file path in ProgramData to store the log that comes as a result of the crash
                string logPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DRATAVO", "cloud_link_agent_crash.log");

                //We'll just dump the entire exception into a string builder for now
                StringBuilder messages = new StringBuilder();

                //First message would describe the exception having triggered the crash based on its top level exception
                messages.AppendLine(DateTime.Now.ToString(CultureInfo.InvariantCulture) + ":").AppendLine(ex.GetBaseException().Message).AppendLine();

                while (ex != null)
                {
                    //Appending a header to differentiate between an inner exception and an exceptions attributes
                    messages.Append('[').Append(ex.Message).AppendLine("]").AppendLine(ex.StackTrace).AppendLine();

                    //Next iteration
                    ex = ex.InnerException;
                }
                // Overwrites the file, so it only ever holds the latest crash.
                File.WriteAllText(logPath, messages.ToString());
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Ok here")]
        private void StartServices()
        {
            // Get the service configurations from App.config
            ServiceConfigurationSection serviceConfigurationSection =
                ConfigurationManager.GetSection("agent.host") as
                    ServiceConfigurationSection;

            // A missing section, or one of another type, stops the start entirely.
            if (serviceConfigurationSection == null)
            {
                throw new ConfigurationErrorsException(Resources.UnableToReadConfiguration);
            }

            foreach (IServiceConfiguration serviceConfiguration in serviceConfigurationSection.Elements)
            {
                if (serviceConfiguration.Enabled)
                {
                    // Works on a clone, so overrides made to it leave the shared section
                    // untouched.
                    string name = serviceConfiguration.Name;
                    //We will manually override the service configurations on the serviceConfigurationSection
                    IServiceConfiguration agentServiceConfiguration
                        = serviceConfigurationSection.CloneServiceConfigurationByName(name);


                    //Get the services that we require to host
                    try
                    {
                        // Hosts are collected locally first, so an entry that throws part-way adds
                        // none of its hosts.
                        var createdHosts = new List<ServiceHost>();

                        // A factory type takes precedence over InstanceType/ContractType. If the
                        // factory does not implement IServiceFactory, nothing is built and the
                        // entry is logged as invalid below.
                        if (agentServiceConfiguration.FactoryType != null)
                        {
                            //Prefer to use the custom factory type
                            var customFactory = Activator.CreateInstance(agentServiceConfiguration.FactoryType) as IServiceFactory;
                            if (customFactory != null)
                            {
                                createdHosts.AddRange(customFactory.Build(agentServiceConfiguration));
                            }
                        }
                        else if (agentServiceConfiguration.InstanceType != null && agentServiceConfiguration.ContractType != null)
                        {
                            //Use this agent configured service
                            //if there is no custom factory type
                            createdHosts.Add(ServiceFactoryHelper.Build(agentServiceConfiguration));
                        }

                        

                        // An enabled entry that yields no hosts is only logged; the other entries
                        // still start.
                        if (createdHosts.Count > 0)
                        {
                            _serviceHosts.AddRange(createdHosts);
                        }
                        else
                        {
                            _trace.Write(TraceLevel.Error,
                                "CloudLink",
                                string.Format(CultureInfo.InvariantCulture, Resources.InvalidConfiguration, name));
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing entry is logged and skipped, so one bad entry does not prevent
                        // the rest from starting.
                        _trace.Write(TraceLevel.Error,
                            "CloudLink",
                            string.Format(CultureInfo.InvariantCulture, Resources.UnableToConfigure, name));
                        _trace.WriteException(TraceLevel.Error, "CloudLink", ex);
                    }
                }
            }

            // Create the service authorization manager.
            ServiceAuthorizationManager authorizationManager = null;
            // An authorization manager is created only when a thumbprint or user name is
            // configured. Otherwise the hosts keep their default authorization. One instance is
            // shared by all hosts.
            if (!string.IsNullOrEmpty(serviceConfigurationSection.ServiceAuthorizationConfiguration.CertificateThumbprint) ||
                !string.IsNullOrEmpty(serviceConfigurationSection.ServiceAuthorizationConfiguration.UserName))
            {
                authorizationManager = new AgentServiceAuthorizationManager(serviceConfigurationSection.ServiceAuthorizationConfiguration);
            }

            // Add the service authorization manager to each service host, and open the service hosts.
            foreach (ServiceHost serviceHost in this._serviceHosts)
            {
                if (authorizationManager != null)
                {
                    serviceHost.Authorization.ServiceAuthorizationManager = authorizationManager;
                }

                // An Open failure propagates to OnStart, which then aborts every host in the list.
                serviceHost.Open();
            }

            _trace.Write(TraceLevel.Important, "CloudLink", Resources.ServicesStarted);

            // Start the API
            _trace.Write(TraceLevel.Important, "CloudLink", Resources.WebApiServicesStarting);
            // The Web API starts only after all WCF hosts are open.
            StartWebApiServiceHost();
            _trace.Write(TraceLevel.Important, "CloudLink", Resources.WebApiServicesStarted);
        }

        private void StopServices()
        {
            _trace.Write(TraceLevel.Important, "CloudLink", Resources.StoppingServiceHosts);
         
            // Close the services in the reverse order they were opened.
            for (int i = this._serviceHosts.Count - 1; i >= 0; i--)
            {
                // Abort closes the host immediately without waiting for calls in progress.
                // Removing each entry leaves the list empty, so a second StopServices call skips
                // this loop.
                this._serviceHosts[i].Abort();
                this._serviceHosts[i] = null;
                this._serviceHosts.RemoveAt(i);
            }

            _trace.Write(TraceLevel.Important, "CloudLink", Resources.ServicesStopped);

            // Close the web api service.
            _trace.Write(TraceLevel.Important, "CloudLink", Resources.WebApiServicesStopping);
            // The null check covers a failed start in which the Web API host was never created.
            StopWebApiServiceHost();
            _trace.Write(TraceLevel.Important, "CloudLink", Resources.WebApiServicesStopped);
        }

        private void StartWebApiServiceHost()
        {
            // The API resolves from a child container, so its registrations do not reach the root
            // container.
            _webApiServiceHost = new CloudLinkApiServiceHost(new UnityResolver(UnityContainerManager.UnityContainer.CreateChildContainer()));
            _webApiServiceHost.Start();
        }

        private void StopWebApiServiceHost()
        {
            _webApiServiceHost?.Dispose();
        }

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.ServiceName = "Service";
        }
    }
}
