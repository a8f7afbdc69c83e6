/*
 * Keeps one object per type in a dictionary and resolves it by exact type. It also copies every
 * entry into an IServiceCollection as a singleton, so objects made before dependency injection
 * exists are shared with it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Dratavo.IoT.Common;

namespace Dratavo.IoT.ManagementServer.Utilities
{
    public class GlobalServicesContainer : IDisposable
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod()!.DeclaringType!);

        private Dictionary<Type, object> services = [];

        public void Register<T>(object service)
        {
            // Registering the same T again replaces the earlier object. The object is never
            // checked against T, so a mismatch shows up only as an InvalidCastException in
            // Resolve.
            services[typeof(T)] = service;
        }

        public T Resolve<T>()
        {
            Type target = typeof(T);
            if (!services.TryGetValue(target, out var result))
            {
                throw new Exception($"Failed to resolve {target.Name}");
            }

            return (T)result;
        }

        public void RegisterIntoIOC(IServiceCollection serviceCollection)
        {
            foreach ((Type key, object implementationInstance) in services)
            {
                serviceCollection.AddSingleton(key, implementationInstance);
            }
        }

        public void Dispose()
        {
            // Clearing only drops the references; the registered objects are not disposed.
            services.Clear();
        }
    }
}
