namespace Dratavo.HelpDesk.Service.Client
{
    using Framework.Client.Connection;

    /// <summary>
    ///  Provides factory methods to create <see cref="IBasicConnection"/> instance.
    /// </summary>
    public interface IServiceClientFactory
    {
        /// <summary>
        /// Creates a service client of specified type.
        /// </summary>
        /// <typeparam name="T">Specifies the type of <see cref="IBasicConnection"/> interface.</typeparam>
        /// <returns>Type of specified connection.</returns>
        T CreateServiceClient<T>() where T : class, IBasicConnection;

        /// <summary>
        /// Creates a instance of <see cref="IBasicConnection"/>
        /// </summary>
        /// <param name="clientType">Type of client.</param>
        /// <returns>Instance of client.</returns>
        IBasicConnection CreateServiceClient(System.Type clientType);

        /// <summary>
        /// Creates a client of every service known to the factory.
        /// </summary>
        System.Collections.Generic.ICollection<IBasicConnection> CreateAllServiceClient();
    }
}
