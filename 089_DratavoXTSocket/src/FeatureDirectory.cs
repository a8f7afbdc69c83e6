/*
 * Collects a producer's configuration before it reaches the dependency injection collection:
 * feature types become singleton service descriptors, while plugins and socket settings are stored
 * on one XtsApplication. AddXtSockProducerServices creates the builder, hands it to the caller's
 * callback and then reads both results through the internal getters.
 */
using Microsoft.Extensions.DependencyInjection;
using Dratavo.XTSocket.Common.Controllers;
using Dratavo.XTSocket.Common.Error;
using Dratavo.XTSocket.Error.Schema.build;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Iam.Core;
using Dratavo.XTSocket.Iam.Interfaces;
using Dratavo.XTSocket.Transform.Controllers;
using Dratavo.XTSocket.Transform.Interfaces;
using Dratavo.XTSocket.Transform.Models;

// FeatureDirectory is the namespace its callers import (XtsHostBuilder and 268's App).
namespace Dratavo.XTSocket.FeatureDirectory;

    public class Builder
    {
        private readonly XtsApplication xtsApp = new();

        private readonly List<ServiceDescriptor> iFeaturesToRegister = new();

        internal Builder()
        {
        }

        private Builder EnableDataValidation()
        {
            xtsApp.SetEnableDataValidation(false);
            return this;
        }

        /// <summary>
        /// Adds two singleton descriptors: the concrete type, and an IFeature factory that wraps
        /// that same concrete instance in IFeatureWrapper together with the IIamController.
        /// Resolving IFeature therefore needs IIamController registered, which the producer setup
        /// does.
        /// </summary>
        public Builder AddIFeature<TImplementation>() 
            where TImplementation : IFeature
        {
            iFeaturesToRegister.Add(new ServiceDescriptor(
                typeof(TImplementation),
                typeof(TImplementation),
                ServiceLifetime.Singleton));

            // Also register IFeature with the IamWrapper applied
            iFeaturesToRegister.Add(ServiceDescriptor.Singleton<IFeature>(sp =>
            {
                var innerFeature = sp.GetRequiredService<TImplementation>();
                var iamController = sp.GetRequiredService<IIamController>();
                return new IFeatureWrapper(innerFeature, iamController);
            }));

            return this;
        }

        public Builder AdvertisePlugins(List<Plugin> plugins)
        {
            // Collects topic keys across all plugins and keeps those seen more than once;
            // OfType<string> drops null keys. For example, plugins with keys {a, b} and {b} give
            // [b], so the method throws before anything is stored.
            var duplicateTopics = plugins
                .SelectMany(plugin => plugin.Topics)
                .Select(topic => topic.Key)
                .OfType<string>()
                .GroupBy(key => key)
                .Where(g => g.Count() > 1)
                .Select(g => g.Key)
                .ToList();

            if (duplicateTopics.Count > 0)
            {
                throw new DuplicateElementException(duplicateTopics, XTSStatus.OPERATION_FAILED);
            }

            xtsApp.SetPlugins(plugins);
            return this;
        }

       public Builder AddSocketDetails(SocketConfig socketInfo)
        {
            xtsApp.SetSocketInfo(socketInfo);
            return this;
        }

        internal XtsApplication GetXtsApplication()
        {
            return xtsApp;
        }

        /// <summary>
        /// Returns the list itself, not a copy.
        /// </summary>
        internal List<ServiceDescriptor> GetIFeaturesToRegister()
        {
            return iFeaturesToRegister;
        }
    }
