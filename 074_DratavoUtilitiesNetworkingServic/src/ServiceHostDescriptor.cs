/*
 * Immutable result of ServiceConfigurator: the created ServiceHost together with its binding,
 * endpoint, listening URI, metadata URI and endpoint behaviors. All six values are required.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Dratavo.Utilities.Networking.ServiceModel
{
    public sealed class ServiceHostDescriptor
    {
        #region Constructors

        /// <summary>
        /// Internal, so only this assembly creates descriptors. A null argument of any kind throws
        /// ArgumentNullException, because default(Uri) is null.
        /// </summary>
        internal ServiceHostDescriptor(ServiceHost host, Binding binding, ServiceEndpoint serviceEndpoint, Uri uri, Uri metadataUri, IEnumerable<IEndpointBehavior> behaviors)
        {
            if (host == null)
            {
                throw new ArgumentNullException("host");
            }

            if (binding == null)
            {
                throw new ArgumentNullException("binding");
            }

            if (serviceEndpoint == null)
            {
                throw new ArgumentNullException("serviceEndpoint");
            }

            if (uri == default(Uri))
            {
                throw new ArgumentNullException("uri");
            }

            if (metadataUri == default(Uri))
            {
                throw new ArgumentNullException("metadataUri");
            }

            if (behaviors == null)
            {
                throw new ArgumentNullException("behaviors");
            }

            Host = host;
            Binding = binding;
            ServiceEndpoint = serviceEndpoint;
            Uri = uri;
            MetadataUri = metadataUri;
            Behaviors = behaviors;
        }

        #endregion

        #region Properties

        public ServiceHost Host { get; private set; }

        public Binding Binding { get; private set; }

        public ServiceEndpoint ServiceEndpoint { get; private set; }

        public Uri Uri { get; private set; }

        public Uri MetadataUri { get; private set; }

        /// <summary>
        /// ServiceConfigurator passes the endpoint's own behavior collection here, not a copy.
        /// </summary>
        public IEnumerable<IEndpointBehavior> Behaviors { get; private set; }

        #endregion
    }
}
