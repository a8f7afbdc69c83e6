namespace Dratavo.HelpDesk.Service.Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::Unity;
    using Framework.Client.Connection;

    /// <summary>
    /// Creates service clients from the service's container: each client interface resolves to the client the
    /// container has registered for it.
    /// </summary>
    public class ServiceClientFactory : IServiceClientFactory
    {
        public ServiceClientFactory(IUnityContainer container)
        {
            Container = container ?? throw new ArgumentNullException(nameof(container));
        }

        private IUnityContainer Container { get; }

        public T CreateServiceClient<T>() where T : class, IBasicConnection
        {
            return Container.Resolve<T>();
        }

        public IBasicConnection CreateServiceClient(Type clientType)
        {
            return (IBasicConnection)Container.Resolve(clientType);
        }

        /// <summary>
        /// One client of every service interface registered in the container.
        /// </summary>
        public ICollection<IBasicConnection> CreateAllServiceClient()
        {
            return Container.Registrations
                .Select(registration => registration.RegisteredType)
                .Where(type => type.IsInterface && type != typeof(IBasicConnection) && typeof(IBasicConnection).IsAssignableFrom(type))
                .Distinct()
                .Select(CreateServiceClient)
                .ToList();
        }
    }
}
