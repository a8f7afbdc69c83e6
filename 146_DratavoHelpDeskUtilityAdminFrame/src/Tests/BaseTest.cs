// Written from their callers: the admin utility's health-check tests (its shell is absent from the corpus).
namespace Dratavo.HelpDesk.Utility.Admin.Framework.Tests
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading.Tasks;
    using log4net;
    using Dratavo.HelpDesk.Utility.Admin.Framework.Certificates;
    using Dratavo.HelpDesk.Utility.Admin.Framework.Config;

    /// <summary>
    /// One health-check test; a failure is an exception.
    /// </summary>
    public abstract class BaseTest
    {
        protected BaseTest(ILog log)
        {
            Log = log;
        }

        public abstract string TestDescription { get; }

        protected internal ILog Log { get; private set; }

        public Task Run()
        {
            return RunTest();
        }

        protected abstract Task RunTest();
    }

    public class HealthCheckStatus
    {
        public bool IsTestRunning { get; set; }

        public bool? Passed { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// A page's health check: runs a test and keeps its outcome for the view.
    /// </summary>
    public class HealthCheck : INotifyPropertyChanged
    {
        public HealthCheck()
        {
            Status = new HealthCheckStatus();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public HealthCheckStatus Status { get; private set; }

        public async Task RunTest(BaseTest test)
        {
            SetStatus(new HealthCheckStatus { IsTestRunning = true });
            try
            {
                await test.Run();
                SetStatus(new HealthCheckStatus { Passed = true, Message = test.TestDescription });
                test.Log.Info("Passed: " + test.TestDescription);
            }
            catch (Exception exception)
            {
                test.Log.Error("Health-check test failed.", exception);
                var messages = exception is AggregateException aggregate
                    ? new[] { aggregate.Message }.Concat(aggregate.InnerExceptions.Select(e => e.Message))
                    : new[] { exception.Message };
                SetStatus(new HealthCheckStatus { Passed = false, Message = string.Join(Environment.NewLine, messages) });
            }
        }

        private void SetStatus(HealthCheckStatus status)
        {
            Status = status;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Status"));
        }
    }

    /// <summary>
    /// The certificate the port serves is the one the provider holds, and has no errors.
    /// </summary>
    public class CertificateTest : BaseTest
    {
        private readonly int _port;
        private readonly ICertificateProvider _certificateProvider;

        public CertificateTest(int port, ICertificateProvider certificateProvider)
            : base(LogManager.GetLogger(typeof(CertificateTest)))
        {
            _port = port;
            _certificateProvider = certificateProvider;
        }

        public override string TestDescription
        {
            get { return string.Format(CultureInfo.CurrentCulture, "HTTPS certificate test. Port: {0}.", _port); }
        }

        protected override async Task RunTest()
        {
            X509Certificate served = null;
            using (var client = new TcpClient())
            {
                await client.ConnectAsync("localhost", _port);
                using (var ssl = new SslStream(client.GetStream(), false, (s, certificate, chain, errors) => { served = certificate; return true; }))
                {
                    await ssl.AuthenticateAsClientAsync("localhost");
                }
            }

            var expected = _certificateProvider.Certificate;
            if (expected == null || served == null || !string.Equals(expected.GetCertHashString(), served.GetCertHashString(), StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Port {0} does not serve the selected certificate.", _port));
            }

            var errors = _certificateProvider.ValidateCertificate(expected).Where(e => !(e is WarningException)).ToList();
            if (errors.Count > 0)
            {
                throw new AggregateException(_certificateProvider.GetFormattedCertificateErrors(errors), errors);
            }
        }
    }

    /// <summary>
    /// The health check of every HelpDesk service of the live configuration.
    /// </summary>
    public class HelpDeskServiceTest : BaseTest
    {
        private readonly ILiveHelpDeskConfig _config;
        private readonly bool _includeUnmanagedServices;

        public HelpDeskServiceTest(ILiveHelpDeskConfig config, bool includeUnmanagedServices)
            : base(LogManager.GetLogger(typeof(HelpDeskServiceTest)))
        {
            _config = config ?? throw new ArgumentNullException("config");
            _includeUnmanagedServices = includeUnmanagedServices;
        }

        public override string TestDescription
        {
            get { return "HelpDesk services test."; }
        }

        protected override async Task RunTest()
        {
            var errors = new List<Exception>();
            foreach (var service in _config.Services.Where(s => _includeUnmanagedServices || s.SupportsServiceManagement))
            {
                try
                {
                    await new HealthCheckServiceTest(_config, service).Run();
                }
                catch (Exception exception)
                {
                    errors.Add(exception);
                }
            }

            if (errors.Count > 0)
            {
                throw new AggregateException(TestDescription, errors);
            }
        }
    }

    /// <summary>
    /// The web console answers.
    /// </summary>
    public class WebConsoleTest : BaseTest
    {
        private readonly ILiveHelpDeskConfig _config;

        public WebConsoleTest(ILiveHelpDeskConfig config)
            : base(LogManager.GetLogger(typeof(WebConsoleTest)))
        {
            _config = config ?? throw new ArgumentNullException("config");
        }

        public override string TestDescription
        {
            get { return string.Format(CultureInfo.CurrentCulture, "Web console test. Uri: {0}.", _config.WebConsoleUri); }
        }

        protected override async Task RunTest()
        {
            using (var client = new HttpClient())
            using (var response = await client.GetAsync(_config.WebConsoleUri))
            {
                response.EnsureSuccessStatusCode();
            }
        }
    }
}
