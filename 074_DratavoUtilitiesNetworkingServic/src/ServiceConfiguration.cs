/*
 * Describes one HTTP service: server, ports, path suffix, namespace, option flags and optional
 * timeouts, all validated once and immutable afterwards. From these values it derives the endpoint
 * URI, a WCF binding and the endpoint behaviors that the host-side configurator and the client
 * gateway both consume. Secure and insecure variants are separate instances made by copying with
 * the Secure flag set or cleared.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;
using Dratavo.Utilities.Extensions;

namespace Dratavo.Utilities.Networking.ServiceModel
{
    [Serializable]
    public sealed class ServiceConfiguration
    {
        #region Fields

        /// <summary>
        /// Resolves the local machine's DNS name from the loopback address on first use and caches
        /// it for this instance. Copies made by ToAnotherConfiguration resolve it again.
        /// </summary>
        private readonly Lazy<string> _hostDnsName = new Lazy<string>(() => System.Net.Dns.GetHostEntry(System.Net.IPAddress.Loopback).HostName);

        #endregion

        #region Constructors

        public ServiceConfiguration(string server, ServicePortConfiguration portConfiguration, string suffix, string serviceNamespace, ServiceConfigurationOptions options, TimeSpan? openTimeout = null, TimeSpan? closeTimeout = null, TimeSpan? sendTimeout = null, TimeSpan? receiveTimeout = null)
        {
            if (portConfiguration == null)
            {
                throw new ArgumentNullException("portConfiguration");
            }

            // The suffix becomes the URI path, so it must be a non-blank string beginning with
            // '/', such as "/orders". A value like "orders" is rejected.
            if (string.IsNullOrWhiteSpace(suffix))
            {
                throw new ArgumentException("The value can be neither empty nor whitespace-only string nor null.", "suffix");
            }

            if (suffix[0] != '/')
            {
                throw new ArgumentException("The suffix must start from the root.", "suffix");
            }

            if (string.IsNullOrWhiteSpace(serviceNamespace))
            {
                throw new ArgumentException("The value can be neither empty nor whitespace-only string nor null.", "serviceNamespace");
            }

            // Zero is accepted. A null timeout leaves the binding's own default in place, because
            // CreateBinding then skips it.
            if (openTimeout.HasValue && openTimeout.Value < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("openTimeout", openTimeout, "The value cannot be negative.");
            }

            if (closeTimeout.HasValue && closeTimeout.Value < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("closeTimeout", closeTimeout, "The value cannot be negative.");
            }

            if (sendTimeout.HasValue && sendTimeout.Value < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("sendTimeout", sendTimeout, "The value cannot be negative.");
            }

            if (receiveTimeout.HasValue && receiveTimeout.Value < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("receiveTimeout", receiveTimeout, "The value cannot be negative.");
            }

            // A null or blank server falls back to the machine's DNS name, which forces the DNS
            // lookup during construction.
            Server = string.IsNullOrWhiteSpace(server) ? HostDnsName : server;
            PortConfiguration = portConfiguration;
            Suffix = suffix;
            ServiceNamespace = serviceNamespace;
            Options = options;
            OpenTimeout = openTimeout;
            CloseTimeout = closeTimeout;
            SendTimeout = sendTimeout;
            ReceiveTimeout = receiveTimeout;
        }

        #endregion

        #region Properties

        public bool IsRest
        {
            [DebuggerNonUserCode]
            get { return Options.IsAnySet(ServiceConfigurationOptions.Restful); }
        }

        public bool IsSecure
        {
            [DebuggerNonUserCode]
            get { return Options.IsAnySet(ServiceConfigurationOptions.Secure); }
        }

        public bool HasLargeMessageSupport
        {
            [DebuggerNonUserCode]
            get { return Options.IsAnySet(ServiceConfigurationOptions.LargeMessageSupport); }
        }

        public string HostDnsName
        {
            get { return _hostDnsName.Value; }
        }

        public string Server { get; private set; }

        public ServicePortConfiguration PortConfiguration { get; private set; }

        public string Suffix { get; private set; }

        public string ServiceNamespace { get; private set; }

        public ServiceConfigurationOptions Options { get; private set; }

        public TimeSpan? OpenTimeout { get; private set; }

        public TimeSpan? CloseTimeout { get; private set; }

        public TimeSpan? SendTimeout { get; private set; }

        public TimeSpan? ReceiveTimeout { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a new instance and leaves this one unchanged, with every other setting carried
        /// over.
        /// </summary>
        public ServiceConfiguration ToSecureConfiguration()
        {
            return ToAnotherConfiguration(true);
        }

        public ServiceConfiguration ToInsecureConfiguration()
        {
            return ToAnotherConfiguration(false);
        }

        /// <summary>
        /// Uses the configured Server as the host, which is the address clients connect to.
        /// </summary>
        public Uri GetServerUri()
        {
            return GetUri(useHostDnsName: false);
        }

        /// <summary>
        /// Scheme and port both follow IsSecure. With Server "srv", ports 8080/8443, Suffix "/api"
        /// and Secure set, the result is an https URI for srv on port 8443 with path /api. Without
        /// Secure it is http on port 8080. Passing true swaps the host for the local DNS name,
        /// which the service host uses for its listening address.
        /// </summary>
        internal Uri GetUri(bool useHostDnsName)
        {
            var portConfiguration = PortConfiguration;
            var uriBuilder = new UriBuilder(IsSecure ? Uri.UriSchemeHttps : Uri.UriSchemeHttp,
                useHostDnsName ? HostDnsName : Server,
                IsSecure ? portConfiguration.SecurePort : portConfiguration.InsecurePort,
                Suffix);
            return uriBuilder.Uri;
        }

        /// <summary>
        /// The base binding is built first, and then only the timeouts that have values overwrite
        /// its defaults.
        /// </summary>
        internal System.ServiceModel.Channels.Binding CreateBinding()
        {
            var binding = CreateBindingInternal();
            ApplyTimeout(timeout => binding.OpenTimeout = timeout, OpenTimeout);
            ApplyTimeout(timeout => binding.CloseTimeout = timeout, CloseTimeout);
            ApplyTimeout(timeout => binding.SendTimeout = timeout, SendTimeout);
            ApplyTimeout(timeout => binding.ReceiveTimeout = timeout, ReceiveTimeout);
            return binding;
        }

        /// <summary>
        /// Returns null for non-REST configurations, so callers must check the result before adding
        /// it to an endpoint.
        /// </summary>
        internal IEndpointBehavior CreateWebHttpBehavior()
        {
            return IsRest ? new WebHttpBehavior() { HelpEnabled = true } : null;
        }

        internal IEndpointBehavior CreateWsdlBehavior()
        {
            return new WsdlExportBehavior(GetServerUri().AbsoluteUri);
        }

        private static void ApplyTimeout(Action<TimeSpan> setTimeout, TimeSpan? timeout)
        {
            if (timeout.HasValue)
            {
                setTimeout(timeout.Value);
            }
        }

        /// <summary>
        /// Raises the array, read-chunk, name-table and string-content limits to Int32.MaxValue, so
        /// these quotas stop rejecting large messages.
        /// </summary>
        private static void ApplyLargeReaderQuotas(XmlDictionaryReaderQuotas readerQuotas)
        {
            readerQuotas.MaxArrayLength = Int32.MaxValue;
            readerQuotas.MaxBytesPerRead = Int32.MaxValue;
            readerQuotas.MaxNameTableCharCount = Int32.MaxValue;
            readerQuotas.MaxStringContentLength = Int32.MaxValue;
        }

        /// <summary>
        /// Only the Secure flag changes. For example, Restful|Secure becomes Restful, and any other
        /// flags stay as they were.
        /// </summary>
        private ServiceConfiguration ToAnotherConfiguration(bool isSecure)
        {
            var options = Options;
            if (isSecure)
            {
                options = options | ServiceConfigurationOptions.Secure;
            }
            else
            {
                options = options & ~ServiceConfigurationOptions.Secure;
            }

            return new ServiceConfiguration(Server, PortConfiguration, Suffix, ServiceNamespace, options, OpenTimeout, CloseTimeout, SendTimeout, ReceiveTimeout);
        }

        /// <summary>
        /// REST configurations get a WebHttpBinding, and all others get a BasicHttpBinding. Both
        /// are set up the same way: the service namespace; transport security with credentials
        /// inherited from the host when secure, or no security otherwise; and, when large messages
        /// are enabled, maximum buffer and message sizes plus large reader quotas.
        /// </summary>
        private System.ServiceModel.Channels.Binding CreateBindingInternal()
        {
            if (IsRest)
            {
                var webHttpBinding = new WebHttpBinding
                {
                    Namespace = ServiceNamespace,
                    Security =
                        {
                            Mode = IsSecure ? WebHttpSecurityMode.Transport : WebHttpSecurityMode.None,
                            Transport =
                            {
                                ClientCredentialType = IsSecure ? HttpClientCredentialType.InheritedFromHost : HttpClientCredentialType.None
                            }
                        }
                };

                if (HasLargeMessageSupport)
                {
                    webHttpBinding.MaxBufferSize = Int32.MaxValue;
                    webHttpBinding.MaxReceivedMessageSize = Int32.MaxValue;
                    ApplyLargeReaderQuotas(webHttpBinding.ReaderQuotas);
                }

                return webHttpBinding;
            }

            var basicHttpBinding = new BasicHttpBinding
            {
                Namespace = ServiceNamespace,
                Security =
                        {
                            Mode = IsSecure ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None,
                            Transport =
                            {
                                ClientCredentialType = IsSecure ? HttpClientCredentialType.InheritedFromHost : HttpClientCredentialType.None
                            }
                        }
            };
            
            if (HasLargeMessageSupport)
            {
                basicHttpBinding.MaxBufferSize = Int32.MaxValue;
                basicHttpBinding.MaxReceivedMessageSize = Int32.MaxValue;
                ApplyLargeReaderQuotas(basicHttpBinding.ReaderQuotas);
            }
            
            return basicHttpBinding;
        }

        #endregion
    }
}
