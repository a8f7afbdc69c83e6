namespace Dratavo.HelpDesk.Framework.SelfHost
{
    using System.Collections.Generic;
    using global::Unity;

    /// <summary>
    /// The process hosting the services.
    /// </summary>
    public interface IHost
    {
        /// <summary>
        /// The hosted services by name.
        /// </summary>
        IDictionary<string, IServiceHost> Services { get; }

        /// <summary>
        /// The root container; each service's container is a child of it.
        /// </summary>
        IUnityContainer Container { get; }
    }
}
