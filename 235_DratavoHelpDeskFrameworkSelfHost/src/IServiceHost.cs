namespace Dratavo.HelpDesk.Framework.SelfHost
{
    using global::Unity;

    /// <summary>
    /// A service the host runs, which can be stopped and started again.
    /// </summary>
    public interface IServiceHost
    {
        string Name { get; }

        ServiceStatus Status { get; }

        string ServiceUri { get; }

        bool HasPublicApi { get; }

        bool SupportsServiceManagement { get; }

        /// <summary>
        /// Registers the service's types in a child of <paramref name="parentContainer"/> and starts serving its API.
        /// </summary>
        void StartService(IUnityContainer parentContainer);

        /// <summary>
        /// Runs after <see cref="StartService"/> has completed.
        /// </summary>
        void PostStartup();

        void StopService();
    }
}
