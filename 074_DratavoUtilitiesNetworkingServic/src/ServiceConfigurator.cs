/*
 * Builds a WCF ServiceHost for one service contract from a ServiceConfiguration, supplying the
 * service as a singleton instance, a generic type or a runtime Type. Each path funnels into one
 * routine. That routine derives the URI, binding and behaviors from the configuration, creates the
 * host, adds the endpoint and an HTTP GET metadata behavior, and returns everything in a
 * ServiceHostDescriptor. The host is not opened here.
 */
using System;
using System.Globalization;
using System.ServiceModel;
using System.ServiceModel.Description;
using Dratavo.Utilities.Extensions;

namespace Dratavo.Utilities.Networking.ServiceModel
{
    public sealed class ServiceConfigurator<TServiceInterface> where TServiceInterface : class
    {
        #region Constructors

        public ServiceConfigurator(ServiceConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            Configuration = configuration;
        }

        #endregion

        #region Properties

        public ServiceConfiguration Configuration { get; private set; }

        #endregion

        #region Methods

        public ServiceHostDescriptor CreateServiceHost(TServiceInterface singletonServiceInstance)
        {
            if (singletonServiceInstance == null)
            {
                throw new ArgumentNullException("singletonServiceInstance");
            }

            return CreateServiceHostInternal(() => new ServiceHost(singletonServiceInstance));
        }

        public ServiceHostDescriptor CreateServiceHost<TService>() where TService : TServiceInterface
        {
            return CreateServiceHostInternal(() => new ServiceHost(typeof(TService)));
        }

        /// <summary>
        /// Lets the service type be chosen at run time. A type that does not implement
        /// TServiceInterface is rejected before any host is built.
        /// </summary>
        public ServiceHostDescriptor CreateServiceHost(Type serviceType)
        {
            if (!typeof(TServiceInterface).IsAssignableFrom(serviceType))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The service of the specified type '{0}' does not implement the required service interface '{1}'.", serviceType.GetQualifiedName(), typeof(TServiceInterface).GetQualifiedName()), "serviceType");
            }

            return CreateServiceHostInternal(() => new ServiceHost(serviceType));
        }

        private ServiceHostDescriptor CreateServiceHostInternal(Func<ServiceHost> createServiceHost)
        {
            if (createServiceHost == null)
            {
                throw new ArgumentNullException("createServiceHost");
            }

            // A secure service still publishes metadata over plain HTTP, so the insecure twin
            // supplies that address. For insecure services no twin is needed.
            var insecureConfiguration = Configuration.IsSecure
                                            ? Configuration.ToInsecureConfiguration()
                                            : null;

            // The listening address uses the local DNS name, while the metadata address uses the
            // configured Server.
            var uri = Configuration.GetUri(useHostDnsName: true);
            var binding = Configuration.CreateBinding();
            var webHttpBehavior = Configuration.CreateWebHttpBehavior();
            var wsdlBehavior = Configuration.CreateWsdlBehavior();
            // The host is created only after the configuration-derived objects exist, so a failure
            // in those steps leaves no host to clean up.
            var serviceHost = createServiceHost();

            try
            {
                // The endpoint is typed by the contract interface TServiceInterface, not by the
                // concrete service type.
                var endpoint = serviceHost.AddServiceEndpoint(typeof(TServiceInterface), binding, uri);
                if (webHttpBehavior != null)
                {
                    endpoint.Behaviors.Add(webHttpBehavior);
                }
                if (wsdlBehavior != null)
                {
                    endpoint.Behaviors.Add(wsdlBehavior);
                }

                var metadataPublicationUri = insecureConfiguration == null
                                                                           ? Configuration.GetServerUri()
                                                                           : insecureConfiguration.GetUri(useHostDnsName: false);

                // Metadata is exposed by HTTP GET at the chosen address and exported with
                // WS-Policy 1.2.
                serviceHost.Description.Behaviors.Add(new ServiceMetadataBehavior
                {
                    HttpGetEnabled = true,
                    HttpGetUrl = metadataPublicationUri,
                    MetadataExporter =
                        {
                            PolicyVersion = PolicyVersion.Policy12
                        }
                });
                    
                return new ServiceHostDescriptor(serviceHost, binding, endpoint, uri, metadataPublicationUri, endpoint.Behaviors);                    
            }
            catch (Exception)
            {
                // The partly configured host is disposed before the original exception is
                // rethrown, so callers never receive a half-built host.
                serviceHost.DisposeSafely();
                throw;
            }
        }

        #endregion
    }
}
