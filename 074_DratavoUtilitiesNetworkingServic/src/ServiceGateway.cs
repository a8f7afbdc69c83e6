/*
 * Client-side holder for one WCF channel to a TServiceInterface service, with the channel factory
 * built lazily from one of several sources. The first read of Channel creates the channel from the
 * factory and caches it, and later reads return the same channel. Channel creation, the disposed
 * check and Dispose share one lock, so concurrent callers never create two channels or use one
 * after disposal. Dispose releases the channel and, only if it was ever built, the factory.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Dratavo.Utilities.Extensions;

namespace Dratavo.Utilities.Networking.ServiceModel
{
    public sealed class ServiceGateway<TServiceInterface> : IDisposable where TServiceInterface : class
    {
        #region Fields

        /// <summary>
        /// Each constructor sets this only once. The factory itself is not built until
        /// ChannelFactory or Channel is first read.
        /// </summary>
        private readonly Lazy<System.ServiceModel.ChannelFactory<TServiceInterface>> _channelFactory;
        private bool _isDisposed;
        /// <summary>
        /// Holds the single cached channel. It stays null until Channel is first read and is reset
        /// to default by Dispose.
        /// </summary>
        private TServiceInterface _channel;
        private readonly object _syncLock = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// An empty or null configuration name is rejected. A null remoteAddress is passed straight
        /// to the ChannelFactory constructor.
        /// </summary>
        public ServiceGateway(string endpointConfigurationName, EndpointAddress remoteAddress)
        {
            if (string.IsNullOrEmpty(endpointConfigurationName))
            {
                throw new ArgumentException("The value can be neither empty string nor null.", "endpointConfigurationName");
            }

            _channelFactory = Lazy.Create(() => new System.ServiceModel.ChannelFactory<TServiceInterface>(endpointConfigurationName, remoteAddress));
        }

        public ServiceGateway(string endpointConfigurationName)
            : this(endpointConfigurationName, remoteAddress: null)
        {
        }

        public ServiceGateway(Binding binding, EndpointAddress remoteAddress)
        {
            if (binding == null)
            {
                throw new ArgumentNullException("binding");
            }

            _channelFactory = Lazy.Create(() => new System.ServiceModel.ChannelFactory<TServiceInterface>(binding, remoteAddress));
        }

        public ServiceGateway(Binding binding)
            : this(binding, remoteAddress: null)
        {
        }

        public ServiceGateway(ServiceEndpoint endpoint)
        {
            if (endpoint == null)
            {
                throw new ArgumentNullException("endpoint");
            }

            _channelFactory = Lazy.Create(() => new System.ServiceModel.ChannelFactory<TServiceInterface>(endpoint));
        }

        public ServiceGateway(Func<System.ServiceModel.ChannelFactory<TServiceInterface>> createChannelFactory)
        {
            if (createChannelFactory == null)
            {
                throw new ArgumentNullException("createChannelFactory");
            }

            _channelFactory = Lazy.Create(createChannelFactory);
        }

        /// <summary>
        /// The URI, binding and web behavior are computed now. Only the factory construction is
        /// deferred, so configuration errors surface in this constructor. The client targets the
        /// configured Server, not the local DNS name.
        /// </summary>
        public ServiceGateway(ServiceConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            var uri = configuration.GetServerUri();
            var binding = configuration.CreateBinding();
            var webHttpBehaviour = configuration.CreateWebHttpBehavior();

            _channelFactory = Lazy.Create(() =>
            {
                var channelFactory = new System.ServiceModel.ChannelFactory<TServiceInterface>(binding, new EndpointAddress(uri));
                if (webHttpBehaviour != null)
                {
                    channelFactory.Endpoint.Behaviors.Add(webHttpBehaviour);
                }
                return channelFactory;
            });
        }

        #endregion

        #region Properties

        public System.ServiceModel.ChannelFactory<TServiceInterface> ChannelFactory
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get { return _channelFactory.Value; }
        }

        /// <summary>
        /// Once disposed, every read throws ObjectDisposedException, even if a channel was created
        /// earlier.
        /// </summary>
        public TServiceInterface Channel
        {
            get
            {
                lock (_syncLock)
                {
                    if (_isDisposed)
                    {
                        throw new ObjectDisposedException(GetType().GetQualifiedName());
                    }

                    if (_channel == null)
                    {
                        _channel = _channelFactory.EnsureNotNull().Value.CreateChannel();
                    }

                    return _channel;
                }
            }
        }

        public bool IsDisposed
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get
            {
                lock (_syncLock)
                {
                    return _isDisposed;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A second call returns at once. The channel is released first, then the factory, and the
        /// factory only if the lazy value was created, so disposal never builds a factory just to
        /// dispose it.
        /// </summary>
        public void Dispose()
        {
            lock (_syncLock)
            {
                if (_isDisposed)
                {
                    return;
                }

                (_channel as IDisposable).DisposeSafely();
                _channel = default(TServiceInterface);

                if (_channelFactory.IsValueCreated)
                {
                    _channelFactory.Value.DisposeSafely();
                }

                _isDisposed = true;
            }
        }

        #endregion
    }
}
