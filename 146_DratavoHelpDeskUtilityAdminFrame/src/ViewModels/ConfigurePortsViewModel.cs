namespace Dratavo.HelpDesk.Utility.Admin.Framework.ViewModels
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using log4net;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.PubSubEvents;
    using Dratavo.HelpDesk.Framework.Client;
    using Dratavo.HelpDesk.Utility.Admin.Framework.Certificates;
    using Dratavo.HelpDesk.Utility.Admin.Framework.Config;
    using Dratavo.HelpDesk.Utility.Admin.Framework.Properties;
    using Dratavo.HelpDesk.Utility.Admin.Framework.Tests;

    /// <summary>
    /// The config ports view model.
    /// </summary>
    [ExportViewModel]
    public class ConfigurePortsViewModel : HelpDeskPageViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ConfigurePortsViewModel));

        private string _httpsPort;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurePortsViewModel"/> class.
        /// </summary>
        /// <param name="eventAggregator">
        /// The hosting applications event aggregator.
        /// </param>
        /// <param name="certificateProvider">
        /// The certificate provider.
        /// </param>
        /// <param name="mutableConfig">
        /// The IMutableHelpDeskConfig.
        /// </param>
        /// <param name="liveConfig">
        /// The ILiveHelpDeskConfig.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="mutableConfig"/> is null.
        /// </exception>
        public ConfigurePortsViewModel(
           IEventAggregator eventAggregator,
           ICertificateProvider certificateProvider,
           IMutableHelpDeskConfig mutableConfig,
           ILiveHelpDeskConfig liveConfig)
           : base(eventAggregator, mutableConfig)
        {
            if (mutableConfig == null)
            {
                throw new ArgumentNullException("mutableConfig");
            }

            LiveConfig = liveConfig;

            // A null consolidated port means the configured ports are not one shared value; the
            // box then starts empty and the conflict warning is shown.
            int? consolidatedPort = mutableConfig.GetConsolidatedPortNumber();
            HttpsPort = consolidatedPort.HasValue ? consolidatedPort.ToString() : string.Empty;

            ConflictingPorts = !consolidatedPort.HasValue;
            CertificateProvider = certificateProvider;
            RunTestCommand = new DelegateCommand(OnRunTest);
            HelpDeskServiceHealthTest = new HealthCheck();
            WebConsoleHealthTest = new HealthCheck();
        }

        /// <summary>
        /// Gets the help desk service health check results.
        /// </summary>
        public HealthCheck HelpDeskServiceHealthTest { get; private set; }

        /// <summary>
        /// Gets the web console health check results.
        /// </summary>
        public HealthCheck WebConsoleHealthTest { get; private set; }

        /// <summary>
        /// Gets the run test command.
        /// </summary>
        public DelegateCommandBase RunTestCommand { get; private set; }

        /// <summary>
        /// Gets or sets the https port.
        /// </summary>
        [Range(1, 65535, ErrorMessageResourceName = "Invalid_Port_Message", ErrorMessageResourceType = typeof(Resources))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Invalid_Port_Message", ErrorMessageResourceType = typeof(Resources))]
        public string HttpsPort
        {
            get
            {
                return _httpsPort;
            }

            set
            {
                if (_httpsPort != value)
                {
                    _httpsPort = value;
                    NotifyPropertyChanged("HttpsPort");
                }
            }
        }

        /// <summary>
        /// Gets a value that determines whether there are conflicting ports.
        /// </summary>
        public Visibility ConflictingPortsWarningVisibility
        {
            get
            {
                return !ConflictingPorts ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets the save priority.
        /// </summary>
        public override int SavePriority
        {
            // Fixed save priority of 1 for this page when pages are saved.
            get { return 1; }
        }

        /// <summary>
        /// Gets a value indicating whether the configured ports are conflicting.
        /// </summary>
        private bool ConflictingPorts { get; set; }

        /// <summary>
        /// Gets the ILiveHelpDeskConfig.
        /// </summary>
        private ILiveHelpDeskConfig LiveConfig { get; set; }

        /// <summary>
        /// Gets the current selected port.
        /// </summary>
        private int? CurrentPort
        {
            get
            {
                // A port that fails the Range or Required rules yields null, so invalid text never
                // reaches the configuration.
                if (!IsPropertyValid("HttpsPort"))
                {
                    return null;
                }

                int port;

                // Range allows 1 to 65535; "0", "70000" or "abc" give null, while "443" gives 443.
                return string.IsNullOrEmpty(HttpsPort) || !int.TryParse(HttpsPort, out port) ? null : port;
            }
        }

        /// <summary>
        /// Gets the ICertificateProvider.
        /// </summary>
        private ICertificateProvider CertificateProvider { get; set; }

        /// <inheritdoc />
        public override bool ApplyChanges()
        {
            // Only an unparsable or out-of-range port blocks saving; a valid port was already
            // written to the mutable config as it was typed.
            if (!CurrentPort.HasValue)
            {
                Log.WarnFormat("Invalid port number: {0}", HttpsPort);
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        protected override void OnPropertyChangedCompleted(string propertyName)
        {
            if (propertyName == "HttpsPort")
            {
                // Each valid edit is pushed at once with SetPortNumber; invalid text leaves the
                // last valid port in the config.
                int? portToUse = CurrentPort;
                if (portToUse != null)
                {
                    MutableConfig.SetPortNumber(portToUse.GetValueOrDefault());
                }
            }

            base.OnPropertyChangedCompleted(propertyName);
        }

        /// <inheritdoc />
        protected override async Task OnRunHealthChecks()
        {
            // The two checks run one after the other; the web console test starts only after the
            // service test completes, and a busy check is skipped rather than awaited.
            if (!HelpDeskServiceHealthTest.Status.IsTestRunning)
            {
                await HelpDeskServiceHealthTest.RunTest(new HelpDeskServiceTest(LiveConfig, true));
            }
            
            if (!WebConsoleHealthTest.Status.IsTestRunning)
            {
                await WebConsoleHealthTest.RunTest(new WebConsoleTest(LiveConfig));
            }
        }

        /// <inheritdoc />
        protected override void OnModelReloaded(bool eventParameter)
        {
            // Recomputed from the reloaded configuration, since a reload can merge or split the
            // ports.
            int? consolidatedPort = MutableConfig.GetConsolidatedPortNumber();
            HttpsPort = consolidatedPort.HasValue ? consolidatedPort.ToString() : string.Empty;
            ConflictingPorts = !consolidatedPort.HasValue;
            base.OnModelReloaded(eventParameter);
        }

        /// <summary>
        /// Runs the health checks.
        /// </summary>
        private async void OnRunTest()
        {
            await RunHealthChecks();
        }
    }
}
