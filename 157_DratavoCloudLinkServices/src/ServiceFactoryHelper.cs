/*
 * Builds WCF service hosts and client endpoints from an IServiceConfiguration. Build creates a
 * host for the configured implementation type and adds error handling, throttling, custom
 * client-certificate validation and authorization settings before attaching one endpoint for the
 * contract. GetServiceEndpoint builds the matching client-side endpoint. Both share GetBinding and
 * GetEndpointUri, so host and client agree on binding and address for the same configuration, and
 * both log the resulting address through the IProgramTrace resolved from the service locator.
 */
namespace Dratavo.CloudLink.Services
{
    #region Usings

    using System;
    using System.Globalization;
    using System.ServiceModel;
    using System.ServiceModel.Configuration;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using System.ServiceModel.Web;
    using Dratavo.CloudLink.Contracts.Configuration;
    using Dratavo.CloudLink.Abstractions.LegacyContracts.Configuration;
    using Dratavo.Diagnostics;
    using Dratavo.WcfHelpers;

#endregion

    /// <summary>
    /// The helper class, which allows to create a service instance to process client requests.
    /// </summary>
    public static class ServiceFactoryHelper
    {
        #region  Readonly & Static Fields

        /// <summary>
        /// Used for net.tcp only, where a configured receive timeout of exactly 0 means no limit.
        /// </summary>
        private static readonly TimeSpan MaxReceiveTimeout = TimeSpan.MaxValue;

        #endregion

        #region  Constants

        /// <summary>
        /// These apply when the matching configuration value is 0 or less; the receive default is
        /// used only by the HTTP binding.
        /// </summary>
        private const int DefaultOpenTimeoutInSeconds = 10;

        private const int DefaultReceiveTimeoutInSeconds = 120;
        private const int DefaultSentTimeoutInSeconds = 120;
        private const int DefaultMaxConcurrentCalls = 300;

        /// <summary>
        /// Used when the configuration leaves Host null or empty.
        /// </summary>
        private const string DefaultHost = "localhost";

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates an instance of <see cref="ServiceHost"/> using provided configuration.
        /// </summary>
        /// <param name="configuration">The service configuration.</param>
        /// <returns>Returns new instance of <see cref="ServiceHost"/>.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability",
            "CA2000:Dispose objects before losing scope", Justification = "By design")]
        public static ServiceHost Build(IServiceConfiguration configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));

            // StartsWith matches both http and https, so either scheme gets a WebServiceHost;
            // every other scheme gets a plain ServiceHost.
            var service = configuration.Scheme.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                ? new WebServiceHost(configuration.InstanceType)
                : new ServiceHost(configuration.InstanceType);

            AddCommonBehaviors(service);

            // A MaxConcurrentCalls of 0 or less falls back to 300.
            AddThrottlingBehavior(service,
                                  configuration.MaxConcurrentCalls > 0
                                      ? configuration.MaxConcurrentCalls
                                      : DefaultMaxConcurrentCalls);
            AddCertificateValidationBehavior(service);

            AddAuthorizationBehavior(service, configuration);

            var binding = GetBinding(configuration);
            var endpointUri = GetEndpointUri(configuration);
            service.AddServiceEndpoint(configuration.ContractType, binding, endpointUri);

            var trace = CommonServiceLocator.ServiceLocator.Current.GetInstance<IProgramTrace>();
            trace.Write(TraceLevel.Information, "CloudLink",
                        string.Format(CultureInfo.CurrentCulture, "Configured service of type {0} at address {1}.",
                                      configuration.ContractType.Name, endpointUri.AbsoluteUri));

            // The host is returned unopened, so the caller is responsible for opening and closing
            // it.
            return service;
        }
        
        /// <summary>
        /// Creates an instance of <see cref="ServiceEndpoint"/> using provided configuration.
        /// </summary>
        /// <param name="configuration">The service configuration.</param>
        /// <returns>Returns new instance of <see cref="ServiceEndpoint"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="configuration" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException">Invalid client certificate.</exception>
        public static ServiceEndpoint GetServiceEndpoint(IServiceConfiguration configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));

            var binding = GetBinding(configuration);
            var address = new EndpointAddress(GetEndpointUri(configuration));
            // The contract description is read from ContractType, which must be a WCF service
            // contract type for ContractDescription.GetContract to succeed.
            var serviceEndpoint = new ServiceEndpoint(ContractDescription.GetContract(configuration.ContractType),
                                                      binding, address);
            var webHttpBinding = binding as WebHttpBinding;
            if (webHttpBinding != null)
            {
                serviceEndpoint.Behaviors.Add(new WebHttpBehavior());
            }

            // With a thumbprint set, the endpoint presents that certificate from LocalMachine\My
            // as its client credential. If the lookup returns null after a certificate store
            // error, the endpoint is returned without a client certificate, while a thumbprint
            // with no match throws ArgumentException.
            if (!string.IsNullOrEmpty(configuration.SslCertificateThumbrint))
            {
                var serviceOnBehalfOfClientProxy = new ClientCredentials();
                var clientCertificate = GetCertificateByThumbprint(configuration.SslCertificateThumbrint);
                if (clientCertificate != null)
                {
                    serviceOnBehalfOfClientProxy.ClientCertificate.Certificate = clientCertificate;
                    serviceEndpoint.Behaviors.Add(serviceOnBehalfOfClientProxy);
                }
            }

            var trace = CommonServiceLocator.ServiceLocator.Current.GetInstance<IProgramTrace>();
            trace.Write(TraceLevel.Information, "CloudLink",
                        string.Format(CultureInfo.CurrentCulture,
                                      "Configured service endpoint of type {0} at address {1}.",
                                      configuration.ContractType.Name, serviceEndpoint.Address.Uri.AbsoluteUri));

            return serviceEndpoint;
        }

        /// <summary>
        /// Gets an endpoint URI using provided configuration.
        /// </summary>
        /// <param name="configuration">The service configuration.</param>
        /// <returns>Returns configured endpoint URI.</returns>
        public static Uri GetEndpointUri(IServiceConfiguration configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));

            // The URI is assembled from scheme, host, port and path alone, so no query or user
            // info ever becomes part of the address.
            return new UriBuilder
            {
                Scheme = configuration.Scheme,
                Host = string.IsNullOrEmpty(configuration.Host) ? DefaultHost : configuration.Host,
                Port = configuration.Port,
                Path = configuration.Path
            }.Uri;
        }

        /// <summary>
        /// Gets a binding type using provided configuration.
        /// </summary>
        /// <param name="configuration">The service configuration.</param>
        /// <returns>Returns <see cref="System.ServiceModel.Channels.Binding"/> instance.</returns>
        public static System.ServiceModel.Channels.Binding GetBinding(IServiceConfiguration configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));

            // Only the net.tcp scheme, in any letter case, gets a NetTcpBinding; every other
            // scheme falls to the BasicHttpBinding branch.
            if (configuration.Scheme.Equals("net.tcp", StringComparison.OrdinalIgnoreCase))
            {
                // Transport security is always on. Open and send timeouts fall back to 10 and 120
                // seconds when 0 or less, and a receive timeout of exactly 0 becomes
                // TimeSpan.MaxValue. Incoming messages are capped at 4194304 bytes. A
                // ClientCredentialType of 0 counts as unset and selects Certificate, so 0 cannot
                // pick the enum's None; any other integer is cast as is, for example 1 gives
                // Windows.
                var netTcpBinding = new NetTcpBinding(SecurityMode.Transport)
                {
                    OpenTimeout =
                        TimeSpan.FromSeconds(configuration.OpenTimeoutInSeconds > 0
                                                 ? configuration.OpenTimeoutInSeconds
                                                 : DefaultOpenTimeoutInSeconds),
                    ReceiveTimeout = configuration.ReceiveTimeoutInSeconds == 0 ? MaxReceiveTimeout :  TimeSpan.FromSeconds(configuration.ReceiveTimeoutInSeconds),
                    MaxReceivedMessageSize = 4194304,
                    SendTimeout =
                        TimeSpan.FromSeconds(configuration.SentTimeoutInSeconds > 0
                                                 ? configuration.SentTimeoutInSeconds
                                                 : DefaultSentTimeoutInSeconds),
                    Security =
                    {
                        Transport =
                        {
                            ClientCredentialType =
                                (TcpClientCredentialType)(configuration.ClientCredentialType != 0
                                    ? configuration.ClientCredentialType
                                    : (int)TcpClientCredentialType.Certificate)
                        }
                    }
                };
                // Mono's NetTcpBinding has no reliable session (ReliableSession is null there).
                if (netTcpBinding.ReliableSession != null)
                    netTcpBinding.ReliableSession.Enabled = true;
                return netTcpBinding;
            }
            else
            {
                // https selects transport security and any other scheme selects none. The
                // timeouts, message cap and credential rule match the net.tcp branch, except that
                // a receive timeout of 0 or less becomes 120 seconds. Here a ClientCredentialType
                // of 1 gives Basic.
                return new BasicHttpBinding(configuration.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase)
                                                ? BasicHttpSecurityMode.Transport
                                                : BasicHttpSecurityMode.None)
                {
                    OpenTimeout =
                        TimeSpan.FromSeconds(configuration.OpenTimeoutInSeconds > 0
                                                 ? configuration.OpenTimeoutInSeconds
                                                 : DefaultOpenTimeoutInSeconds),
                    ReceiveTimeout =
                        TimeSpan.FromSeconds(configuration.ReceiveTimeoutInSeconds > 0
                                                 ? configuration.ReceiveTimeoutInSeconds
                                                 : DefaultReceiveTimeoutInSeconds),
                    MaxReceivedMessageSize = 4194304,
                    SendTimeout =
                        TimeSpan.FromSeconds(configuration.SentTimeoutInSeconds > 0
                                                 ? configuration.SentTimeoutInSeconds
                                                 : DefaultSentTimeoutInSeconds),
                    Security =
                    {
                        Transport =
                        {
                            ClientCredentialType =
                                (HttpClientCredentialType)(configuration.ClientCredentialType != 0
                                    ? configuration.ClientCredentialType
                                    : (int)HttpClientCredentialType.Certificate)
                        }
                    }
                };
            }
        }

        #endregion

        #region  Methods

        private static System.Security.Cryptography.X509Certificates.X509Certificate2 GetCertificateByThumbprint(
            string certificateThumbprint)
        {
            // Searches the local machine's personal store, including certificates that are expired
            // or untrusted because validOnly is false, and returns the first match.
            var store = new System.Security.Cryptography.X509Certificates.X509Store(
                System.Security.Cryptography.X509Certificates.StoreName.My,
                System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);
            try
            {
                store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
                System.Security.Cryptography.X509Certificates.X509Certificate2Collection certificatesWith =
                    store.Certificates.Find(System.Security.Cryptography.X509Certificates.X509FindType.FindByThumbprint,
                                            certificateThumbprint, false);
                // A missing certificate throws ArgumentException, which the catch below does not
                // handle, so it reaches the caller; only a CryptographicException from the store
                // is logged and turned into null.
                if (certificatesWith.Count == 0)
                    throw new ArgumentException("Unable to find certificate.");

                var certificate = certificatesWith[0];
                return certificate;
            }
            catch (System.Security.Cryptography.CryptographicException exc)
            {
                var trace = CommonServiceLocator.ServiceLocator.Current.GetInstance<IProgramTrace>();
                trace.Write(TraceLevel.Error, "CloudLink",
                            string.Format(CultureInfo.CurrentCulture,
                                          "Unable to find certificate with thumbprint {0}. Exception {1}",
                                          certificateThumbprint, exc));
                return null;
            }
            finally
            {
                // The store is closed on every path, including the throw for a missing
                // certificate.
                store.Close();
            }
        }

        private static void AddAuthorizationBehavior(ServiceHost service, IServiceConfiguration configuration)
        {
            // Leaves the host unchanged when it has no ServiceAuthorizationBehavior.
            var authorization = service.Description.Behaviors.Find<ServiceAuthorizationBehavior>();
            if (authorization == null)
                return;
            // The configured integer is used only if it names a defined PrincipalPermissionMode
            // member; any other value, such as 99, becomes None.
            authorization.PrincipalPermissionMode =
                (PrincipalPermissionMode)(Enum.IsDefined(typeof (PrincipalPermissionMode), configuration.PrincipalPermissionMode)
                    ? configuration.PrincipalPermissionMode
                    : (int)PrincipalPermissionMode.None);
        }

        /// <summary>
        /// Switches client certificate checks to ChainCertificateValidator, which accepts a
        /// certificate only if an X509Chain can be built for it without revocation checks;
        /// RevocationMode is set to NoCheck here as well.
        /// </summary>
        private static void AddCertificateValidationBehavior(ServiceHost service)
        {
            // Configure certificate validation to handle ChainTrust mode properly
            service.Credentials.ClientCertificate.Authentication.CertificateValidationMode =
                System.ServiceModel.Security.X509CertificateValidationMode.Custom;
            // There is no support to revocation for chained certificates
            service.Credentials.ClientCertificate.Authentication.RevocationMode =
                System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck;
            service.Credentials.ClientCertificate.Authentication.CustomCertificateValidator =
                new ChainCertificateValidator();
        }

        private static void AddCommonBehaviors(ServiceHost service)
        {
            // If the service locator throws ActivationException, the whole step is skipped, so
            // neither the error handling behaviour nor the message inspectors are added.
            try
            {
                var errorHandler =
                    CommonServiceLocator.ServiceLocator.Current.GetInstance<IErrorHandler>();
                // A null handler only skips the error handling behaviour; the inspectors are still
                // added.
                if (errorHandler != null)
                {
                    service.Description.Behaviors.Add(new ErrorHandlingServiceBehavior(errorHandler));
                }

                // Adds a StrictTransportHeaderInspector to every endpoint dispatcher the host
                // currently has.
                foreach (var dispatcher in service.ChannelDispatchers)
                {
                    foreach (var endpoint in ((ChannelDispatcher) dispatcher).Endpoints)
                    {
                        endpoint.DispatchRuntime.MessageInspectors.Add(new StrictTransportHeaderInspector());
                    }
                }
            }
            catch (CommonServiceLocator.ActivationException)
            {
                // Do nothing.
            }
        }

        /// <summary>
        /// One limit is applied to concurrent calls, instances and sessions alike, for example 300
        /// each with the default.
        /// </summary>
        private static void AddThrottlingBehavior(ServiceHost service, int maxConcurrentCalls)
        {
            service.Description.Behaviors.Add(new ServiceThrottlingBehavior
            {
                MaxConcurrentCalls = maxConcurrentCalls,
                MaxConcurrentInstances = maxConcurrentCalls,
                MaxConcurrentSessions = maxConcurrentCalls
            });
        }

        #endregion
    }
}
