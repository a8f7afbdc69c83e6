/*
 * Keeps a type-keyed registry of service instances that code can register into and resolve from
 * directly, and that can later be copied into a Microsoft dependency-injection collection as
 * singletons.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace Dratavo.Connect.ManagementServer.Utilities
{
    public class GlobalServicesContainer : IDisposable
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);

        private Dictionary<Type, object> services = new();

        /// <summary>
        /// The key is the type argument T, not the instance's runtime type. Registering the same T
        /// again replaces the earlier instance.
        /// </summary>
        public void Register<T>(object service)
        {
            services[typeof(T)] = service;
        }

        public T Resolve<T>() 
        {
            var type = typeof(T);
    
            if (services.TryGetValue(type, out var resolved))
            {
                return (T)resolved;
            }

            throw new Exception($"Failed to resolve {type.Name}");
        }

        /// <summary>
        /// Copies only what is registered at call time, so later Register calls are not added to
        /// the collection.
        /// </summary>
        public void RegisterIntoIOC(IServiceCollection serviceCollection)
        {
            foreach (var service in services)
            {
                serviceCollection.AddSingleton(service.Key, service.Value);
            }
        }

        public void Dispose()
        {
            // Clears the registry only; registered instances are not disposed here.
            services.Clear();
        }
    }
}
