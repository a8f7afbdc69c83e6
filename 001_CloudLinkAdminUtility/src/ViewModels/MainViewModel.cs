/*
 * Runs the admin utility's main window as a lazily created singleton that owns the security,
 * service-hosting, status and connection-configuration view models. Load copies settings from the
 * shared MainModel singleton into those view models, and SaveConfiguration copies them back,
 * saves, and offers a service restart. Outbound connections are stored as Base64 of UTF-8 JSON.
 * Export and import wrap that JSON together with the transport settings and pass it through
 * AuthenticatedEncryption under a Base64 key. RestartService installs the agent service if it is
 * absent, or else stops and restarts it within one shared time budget, while Save imports
 * certificates and binds the selected one to port 443.
 */
using CloudLinkAdminUtility.Data;
using CloudLinkAdminUtility.Properties;
using CloudLinkAdminUtility.Utils;
using CloudLinkAdminUtility.Utils.ServiceInstaller;
using CloudLinkAdminUtility.Views;
using Dratavo.CloudLink.Common;
using Dratavo.CloudLinkAgent.NetCore.AppConfig;
using Newtonsoft.Json;
using Dratavo.CloudLinkAgent.NetCore.Setup;
using Dratavo.Cryptography;
using Dratavo.Cryptography.Encryption;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows;
using Dratavo.Utilities.Extensions;
using Dratavo.RemoteControl.Cryptography;
using System.Numerics;

namespace CloudLinkAdminUtility.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for Instance; it is set on first access and never reassigned afterwards.
        /// </summary>
        private static MainViewModel _instance;

        private SecurityPanelViewModel _securityPanelViewModel;
        private ServiceHostingPanelViewModel _serviceHostingPanelViewModel;
        private StatusPanelViewModel _statusPanelViewModel;
        /// <summary>
        /// Set only by ExportConfiguration, which stores the key it was given and then reads it
        /// back to encrypt.
        /// </summary>
        private string _masterKey;

        public string AssemblyVersion { get; set; }

        /// <summary>
        /// Lazy creation with no locking; the first caller constructs this view model and all its
        /// child panels.
        /// </summary>
        public static MainViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MainViewModel();
                }

                return _instance;
            }
        }

        public SecurityPanelViewModel SecurityPanelViewModel
        {
            get
            {
                return _securityPanelViewModel;
            }
        }

        public ConfigurationViewModel ConfigurationViewModel { get; }
        
        public ServiceHostingPanelViewModel ServiceHostingPanelViewModel
        {
            get
            {
                return _serviceHostingPanelViewModel;
            }
        }
        public StatusPanelViewModel StatusPanelViewModel
        {
            get
            {
                return _statusPanelViewModel;
            }
        }
        /// <summary>
        /// Private so that instances come only from Instance; ConfigurationViewModel is get-only,
        /// so it can be assigned only here.
        /// </summary>
        private MainViewModel()
        {
            _securityPanelViewModel = new SecurityPanelViewModel();
            _serviceHostingPanelViewModel = new ServiceHostingPanelViewModel();
            _statusPanelViewModel = new StatusPanelViewModel();
            AssemblyVersion = GetAssemblyVersion();
            ConfigurationViewModel = new ConfigurationViewModel();
        }

        public void Exit()
        {
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Loads the model first, then fills the panels from it. When AgentHostSection is null
        /// nothing is copied at all, including the status, security and outbound data that come
        /// from other sections.
        /// </summary>
        public void Load()
        {
            MainModel.Instance.Load();

            // Load Service Configuration section information into view model objects, to be used for binding.
            if (MainModel.Instance.AgentHostSection != null)
            {
                ServiceHostingPanelViewModel.Fqdn = MainModel.Instance.AgentHostSection.Host;

                // A null or empty stored host falls back to this machine's FQDN, so the field is
                // not left blank after loading.
                if (string.IsNullOrEmpty(ServiceHostingPanelViewModel.Fqdn))
                {
                    ServiceHostingPanelViewModel.Fqdn = GetLocalhostFqdn();
                }

                // string.Equals here is ordinal and case-sensitive; if no matching certificate has
                // the stored thumbprint, SelectedCertificate becomes null.
                ServiceHostingPanelViewModel.SelectedCertificate = ServiceHostingPanelViewModel.MatchingCertificates.FirstOrDefault(certificate =>
                    string.Equals(certificate.Thumbprint, MainModel.Instance.AgentHostSection.SslCertificateThumbrint));

                // Each status row records whether its section exists and whether it is enabled; a
                // missing section gives false for both.
                StatusPanelViewModel.Ldap.HasConfiguration = MainModel.Instance.RemoteContextServiceConfiguration != null;
                StatusPanelViewModel.Ldap.Enabled = MainModel.Instance.RemoteContextServiceConfiguration != null && MainModel.Instance.RemoteContextServiceConfiguration.Enabled;

                StatusPanelViewModel.Adcs.HasConfiguration = MainModel.Instance.RemoteAdcsManagerServiceConfiguration != null;
                StatusPanelViewModel.Adcs.Enabled = MainModel.Instance.RemoteAdcsManagerServiceConfiguration != null && MainModel.Instance.RemoteAdcsManagerServiceConfiguration.Enabled;


                StatusPanelViewModel.Sts.HasConfiguration = MainModel.Instance.RemoteSecurityTokenServiceContextConfiguration != null;
                StatusPanelViewModel.Sts.Enabled = MainModel.Instance.RemoteSecurityTokenServiceContextConfiguration != null && MainModel.Instance.RemoteSecurityTokenServiceContextConfiguration.Enabled;

                // Load security panel related info.
                SecurityPanelViewModel.AcceptRequestsFromSelectedHosts = MainModel.Instance.ServiceConfigurationSection.AccessibleHosts.Any();

                // Setting AcceptRequestsFromSelectedHosts on the line above empties the panel's
                // host list, so the stored hosts must be added after it; empty names are skipped
                // and each host gets a fresh id.
                SecurityPanelViewModel.AddNewTrustedHostRange(MainModel.Instance.ServiceConfigurationSection.AccessibleHosts
                                                                    .Select(host => host.HostName)
                                                                    .ToList());
                
                // Load Outbound Configuration section information into view model object, to be used for binding
                foreach (BrokerConfigurationElement connection in MainModel.Instance.OutboundConfiguration)
                {
                    // Each stored value is Base64 of UTF-8 JSON, the format SaveConfiguration
                    // writes; bad Base64 or JSON throws and ends the load. Connections are
                    // appended to the existing collection without clearing it.
                    CloudLinkAgentConfigurationData connectionDetails = JsonConvert.DeserializeObject<CloudLinkAgentConfigurationData>(Encoding.UTF8.GetString(Convert.FromBase64String(connection.Value)));
                    ConfigurationViewModel.Connections.Add(connectionDetails);
                }
            }
        }
        
        /// <summary>
        /// If the service is not installed it is installed, started and the method returns;
        /// otherwise a running, stoppable service is stopped and then started. Any exception
        /// reaching the outer catch is shown, and then the service is uninstalled.
        /// </summary>
        public void RestartService()
        {
            try
            {
                if (!ServiceInstaller.ServiceIsInstalled("CloudLink Agent Service"))
                {
                    try
                    {
                        // The service executable is expected in the same directory as this
                        // utility's assembly; a null directory becomes an
                        // InvalidOperationException.
                        var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetLocalPath())
                            ?? throw new InvalidOperationException("Unable to find path to Cloud Link Agent Service.");
                        ServiceInstaller.InstallAndStart("CloudLink Agent Service", "DRATAVO CloudLink Agent Service", Path.Combine(path, "Dratavo.CloudLink.GrpcServer.exe"));
                        return;
                    }
                    catch (Exception ex)
                    {
                        MainWindow.Instance.ShowMessageBox($"Unable to install and start service 'CloudLink Agent Service'. Error : {ex}", Resources.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                        // Removes the partly installed service and rethrows, so the outer catch
                        // shows a second message and tries to uninstall again.
                        ServiceInstaller.Uninstall("CloudLink Agent Service");
                        throw;
                    }
                }

                // True only when the service was running and was stopped here; it suppresses the
                // started message after a restart.
                bool startRequired = false;
                
                using (var sc = new ServiceController("CloudLink Agent Service"))
                {
                    // One ten-minute budget covers both the stop wait and the start wait.
                    const int serviceTimeoutMilliseconds = 600000; // 10 minutes; DIE EKS-44781
                    // Environment.TickCount counts milliseconds, so the difference with stopTick
                    // gives the time spent stopping.
                    var startTick = Environment.TickCount;
                    var timeout = TimeSpan.FromMilliseconds(serviceTimeoutMilliseconds);

                    // stop the service first
                    if (sc != null && sc.CanStop && sc.Status == ServiceControllerStatus.Running)
                    {
                        startRequired = true;

                        sc.Stop();
                        // WaitForStatus throws a System.ServiceProcess.TimeoutException if the
                        // status is not reached in time, which lands in the outer catch.
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                        // StartPending or Running after the wait means the stop did not take
                        // effect, so no start is attempted.
                        if (sc.Status == ServiceControllerStatus.StartPending ||
                            sc.Status == ServiceControllerStatus.Running)
                        {
                            // Timed out waiting for service to stop; bail out
                            MainWindow.Instance.ShowMessageBox(Resources.MessageServiceStopTimeout, Resources.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }

                    // Adjust the timeout for the service start based on how much time was used up in stop
                    var stopTick = Environment.TickCount;
                    // Example: if stopping took 90,000 ms, the start may wait 600,000 - 90,000 =
                    // 510,000 ms; the 1.5 s sleep below is not deducted.
                    timeout = TimeSpan.FromMilliseconds(serviceTimeoutMilliseconds - (stopTick - startTick));
                    
                    // wait a bit before starting; Just to be on the safe side, as
                    // service might need time for clean up logic.
                    Thread.Sleep(1500);

                    // Reached both after a stop and when the service was not running to begin
                    // with, in which case it is simply started.
                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running, timeout);

                    if (sc.Status != ServiceControllerStatus.Running)
                    {
                        MainWindow.Instance.ShowMessageBox(Resources.ServiceStartTimeout, Resources.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // Running is already certain here, so only startRequired decides: a plain
                    // start shows a confirmation, a restart shows none.
                    if (sc.Status == ServiceControllerStatus.Running && !startRequired)
                    {
                        MainWindow.Instance.ShowMessageBox(Resources.ServiceStarted, Resources.InfoTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure above, including a wait timeout, is shown and followed by an
                // uninstall attempt; an uninstall error gets its own message.
                MainWindow.Instance.ShowMessageBox(ex.Message, Resources.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                try
                {
                    ServiceInstaller.Uninstall("CloudLink Agent Service");
                }
                catch (Exception ex1)
                {
                    MainWindow.Instance.ShowMessageBox(ex1.Message, Resources.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Applies certificate changes to the machine rather than to the configuration file: each
        /// added certificate goes into the LocalMachine personal store unless its thumbprint is
        /// already there, then the selected certificate is bound.
        /// </summary>
        public void Save()
        {
            // Import uploaded certificates into the store
            foreach (var certificate in ServiceHostingPanelViewModel.AddedPersonal)
            {
                ImportIfAbsent(certificate, StoreName.My, StoreLocation.LocalMachine);
            }

            // Save certificate binding (for selected certificate), for specified interface.
            if (ServiceHostingPanelViewModel.SelectedCertificate != null)
            {
                using (var certificateBindingManager = new X509CertificateBindingManager())
                {
                    certificateBindingManager.SetBinding(new System.Net.IPAddress(new byte[] { 0, 0, 0, 0 }), 443, ServiceHostingPanelViewModel.SelectedCertificate);
                }

            }
        }
        /// <summary>
        /// Copies view model state into the MainModel sections and saves; nothing happens if
        /// Configuration or AgentHostSection is null. Host is set before the certificate prompt, so
        /// declining leaves the new host in memory but unsaved.
        /// </summary>
        public void SaveConfiguration()
        {
            if (MainModel.Instance.Configuration != null && MainModel.Instance.AgentHostSection != null)
            {
                // Set and Save Agent Host FQDN.
                MainModel.Instance.AgentHostSection.Host = ServiceHostingPanelViewModel.Fqdn;

                // A mismatch only warns: Yes continues, any other answer returns before anything
                // is saved.
                if (ServiceHostingPanelViewModel.SelectedCertificate != null && !HostNameCheck(ServiceHostingPanelViewModel.SelectedCertificate, ServiceHostingPanelViewModel.Fqdn))
                {
                    var result = MainWindow.Instance.ShowPrompt("Selected certificate does not match the specified hostname. Do you want to proceed?", null, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    if (result != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }

                // No selected certificate is stored as an empty thumbprint.
                MainModel.Instance.AgentHostSection.SslCertificateThumbrint = ServiceHostingPanelViewModel.SelectedCertificate == null ? string.Empty : ServiceHostingPanelViewModel.SelectedCertificate.Thumbprint;

                // StartsWith("http") is true for both http and https schemes, which give
                // Certificate or Anonymous; any other scheme gives WindowsAndCertificate or
                // Windows. A null option counts as false, so for example net.tcp with the option
                // unset gives Windows.
                MainModel.Instance.AgentHostSection.ClientCredentialType = (int)(MainModel.Instance.AgentHostSection.Scheme.StartsWith(Uri.UriSchemeHttp) ?
                                                                            (SecurityPanelViewModel.UseCertificateAuthentication.GetValueOrDefault() ? ClientCredentialType.Certificate : ClientCredentialType.Anonymous) :
                                                                            (SecurityPanelViewModel.UseCertificateAuthentication.GetValueOrDefault() ? ClientCredentialType.WindowsAndCertificate : ClientCredentialType.Windows));
                // Accessible hosts and outbound connections are both rebuilt from scratch, so
                // entries removed in the panels disappear from the saved sections.
                MainModel.Instance.ServiceConfigurationSection.AccessibleHosts.Clear();
                foreach (HostInfo trustedHost in SecurityPanelViewModel.TrustedHosts)
                {
                    MainModel.Instance.ServiceConfigurationSection.AccessibleHosts.Add(trustedHost);
                }

                //Save Outbound Configuration
                MainModel.Instance.OutboundConfiguration.Clear();
                foreach (CloudLinkAgentConfigurationData connection in ConfigurationViewModel.Connections)
                {
                    // Each connection is stored under its AgentName as Base64 of its UTF-8 JSON,
                    // the format Load decodes.
                    var encodedConfig = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(connection)));
                    MainModel.Instance.OutboundConfiguration.Add(new BrokerConfigurationElement(connection.AgentName, encodedConfig));
                }

                //Generate unique agent node id, if not present
                if (string.IsNullOrEmpty(MainModel.Instance.Configuration.AppSettings.Settings["NodeId"].Value))
                {
                    // Indexing Settings by "NodeId" requires that key to exist; an empty value
                    // gets a new GUID in format N, 32 hex digits with no hyphens.
                    MainModel.Instance.Configuration.AppSettings.Settings["NodeId"].Value = System.Guid.NewGuid().ToString("N");
                }
                // The INI file and the model are written before the restart dialog, so a restart
                // picks up the new values.
                EnvironmentUtils.WriteDefaultIniFile();
                MainModel.Instance.Save();
                AdminUtils.ShowRestartServiceDialog();
            }

        }

        /// <summary>
        /// Exports one connection by name: its decoded JSON and the current reconnect delay form an
        /// ExportConfigurationModel, whose JSON is encrypted with the Base64-decoded key and
        /// written to filePath as Base64 text. ImportConfiguration reverses these steps with the
        /// same key.
        /// </summary>
        public void ExportConfiguration(string selectedConnection, string filePath, string securityKey)
        {
            // Retrieve selected connections
            var connection = MainModel.Instance.OutboundConfiguration[selectedConnection];
            var transportConfiguration = new TransportConfiguration()
            {
                DelayBetweenReconnects = MainModel.Instance.TransportConfigurationSection.DelayBetweenReconnects
            };
            // Decodes the stored Base64 back to plain JSON, so the exported model embeds JSON text
            // rather than the storage form.
            var connectionValue = Encoding.UTF8.GetString(Convert.FromBase64String(connection.Value));
            var exportConfiguration = new ExportConfigurationModel()
            {
                BrokerConfiguration = connectionValue,
                TransportConfiguration = JsonConvert.SerializeObject(transportConfiguration)
            };

            _masterKey = securityKey;
            // A key that is not valid Base64 throws FormatException here, before any file is
            // written.
            var filedata = Convert.ToBase64String(AuthenticatedEncryption.Encrypt(Convert.FromBase64String(_masterKey), Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(exportConfiguration))));
            System.IO.File.WriteAllText(filePath, filedata);
            // The success message is shown only if a window named ExportConnection is open.
            CloseWindow("ExportConnection", Resources.ExportConnectionSuccessMsg);
        }

        /// <summary>
        /// Reads a file written by ExportConfiguration: Base64 text, decrypted with the Base64 key
        /// into JSON for ExportConfigurationModel, whose two fields are themselves JSON. A failure
        /// in decoding, decryption or parsing throws before any state changes.
        /// </summary>
        public void ImportConfiguration(string filePath, string masterKey)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException(filePath);
            }

            var filedata = File.ReadAllText(filePath);
            var importedData = JsonConvert.DeserializeObject<ExportConfigurationModel>(Encoding.UTF8.GetString(AuthenticatedEncryption.Decrypt(Convert.FromBase64String(masterKey), Convert.FromBase64String(filedata))));
            
            var configData = JsonConvert.DeserializeObject<CloudLinkAgentConfigurationData>(importedData.BrokerConfiguration);
            var transportConfiguration = JsonConvert.DeserializeObject<TransportConfiguration>(importedData.TransportConfiguration);
            // A connection whose AgentIdentifier is already listed is not added again, but the
            // imported reconnect delay is still applied.
            if (this.ConfigurationViewModel.Connections.FirstOrDefault(x => x.AgentIdentifier == configData.AgentIdentifier) == null)
            {
                this.ConfigurationViewModel.Connections.Add(configData);
            }

            MainModel.Instance.TransportConfigurationSection.DelayBetweenReconnects = transportConfiguration.DelayBetweenReconnects;

            //Save Configuration
            this.SaveConfiguration();
            // SaveConfiguration runs first; if it returns early, the imported data stays in memory
            // only, and this window still closes with the success message.
            CloseWindow("ImportConnection", Resources.ImportConnectionSuccessMsg);
        }
        /// <summary>
        /// Closes only the first open window whose Name equals windowName; a null or blank message
        /// skips the information box, and no match shows nothing.
        /// </summary>
        public void CloseWindow(string windowName, string message)
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window.Name == windowName)
                {
                    window.Close();
                    if (string.IsNullOrWhiteSpace(message)) break;
                    MessageBox.Show(message, "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                }
            }
        }

        /// <summary>
        /// The configured HelpUrl is used only when it parses as an absolute http or https URI;
        /// otherwise the built-in address is opened unchanged. UseShellExecute lets the shell pick
        /// the handler, and any failure is shown as an error box.
        /// </summary>
        internal void Help()
        {
            try
            {
                var url = "https://help.example/mc/help/v{VersionMajor.VersionMinor}/en/cloudlink/helpindex.html";

                var helpUrl = ConfigurationManager.AppSettings["HelpUrl"];
                if (!string.IsNullOrWhiteSpace(helpUrl))
                {
                    if (Uri.TryCreate(helpUrl, UriKind.Absolute, out Uri result))
                    {
                        if (result.Scheme == Uri.UriSchemeHttp || result.Scheme == Uri.UriSchemeHttps)
                        {
                            url = helpUrl;
                        }
                    }
                }

                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MainWindow.Instance.ShowMessageBox(ex.Message, Resources.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private static List<string> GetAlternativeNames(X509Certificate2 certificate)
        {
            // Returns an empty list when the certificate has no extension with this friendly name;
            // otherwise the formatted text has all spaces removed and is split on commas.
            var extension = certificate.Extensions["Subject Alternative Name"];
            if (extension != null)
            {
                return extension.Format(false).Replace(" ", string.Empty).Split(',').ToList();
            }

            return new List<string>();
        }

        private static string GetAssemblyVersion()
        {
            // Reads the file version resource of the running assembly's file.
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        /// <summary>
        /// Returns the first comma-separated part that starts with CN= in any case, trimmed and
        /// without the prefix, or an empty string. Example: "CN=host.local, O=Org" gives
        /// "host.local".
        /// </summary>
        private static string GetCommonName(string subject)
        {
            var items = subject.Split(',').Select(value => value.Trim());
            foreach (var item in items)
            {
                if (item.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
                {
                    return item.Substring(3);
                }
            }

            return string.Empty;
        }

        // Get Fully Qualified DomainName (FQDN) for localhost.
        private static string GetLocalhostFqdn()
        {
            // Example: HostName "srv01" and DomainName "corp.local" give "srv01.corp.local"; with
            // an empty domain the result ends in a dot, as in "srv01.".
            var  properties = IPGlobalProperties.GetIPGlobalProperties();
            return string.Format(CultureInfo.InvariantCulture,"{0}.{1}", properties.HostName, properties.DomainName);
        }

        /// <summary>
        /// Checks if certificate and host name match.
        /// </summary>
        /// <returns><c>true</c> if certificate and host name match; <c>false</c> otherwise.</returns>
        /// <param name="certificate">Certificate.</param>
        /// <param name="hostName">Host name.</param>
        private static bool HostNameCheck(X509Certificate2 certificate, string hostName)
        {
            // The names from the certificate's alternative-name extension are tried together with
            // the CN, and one match is enough; an empty CN is not added.
            var alternativeNames = GetAlternativeNames(certificate);
            // We should check if common name exists in SAN (x509 v3) but if for some reason
            // we deal with certificate whose version is < 3, we check common name as well.
            var commonName = GetCommonName(certificate.Subject);
            if (!string.IsNullOrEmpty(commonName))
            {
                alternativeNames.Add(commonName);
            }
            return alternativeNames.Any(h => IsNameMatch(h, hostName));
        }

        /// <summary>
        /// Duplicates are found by thumbprint among all certificates in the store, valid or not;
        /// the store is closed in finally even if Add throws.
        /// </summary>
        private static void ImportIfAbsent(X509Certificate2 certificate, StoreName storeName, StoreLocation storeLocation)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }

            var store = new X509Store(storeName, storeLocation);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                var foundCertificates = store.Certificates.Find(X509FindType.FindByThumbprint,
                    certificate.Thumbprint, validOnly: false);

                if (foundCertificates.Count > 0)
                {
                    return;
                }

                store.Add(certificate);
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Compares labels from the right, ignoring case. A "*" label matches the remaining host
        /// labels: "*.example.com" against "a.b.example.com" reverses to com, example, * and
        /// returns true at the third step.
        /// </summary>
        private static bool IsNameMatch(string certificateName, string hostName)
        {
            var certificateNameParts = certificateName.Split('.').ToList();
            certificateNameParts.Reverse();

            var hostNameParts = hostName.Split('.').ToList();
            hostNameParts.Reverse();

            int index;
            for (index = 0; index < Math.Min(certificateNameParts.Count, hostNameParts.Count); ++index)
            {
                if (certificateNameParts[index].Equals("*", StringComparison.Ordinal))
                {
                    // Wildcard matches all the rest
                    return true;
                }

                // Any differing label before a wildcard ends the match.
                if (!certificateNameParts[index].Equals(hostNameParts[index], StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return index == hostNameParts.Count && index == certificateNameParts.Count;
        }
    }
}
