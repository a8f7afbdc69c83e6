// Written from their callers: the admin utility's view of the HelpDesk configuration (its shell is absent from the corpus).
namespace Dratavo.HelpDesk.Utility.Admin.Framework.Config
{
    using System;
    using System.Collections.Generic;
    using Dratavo.HelpDesk.Framework.Security.Models;
    using Dratavo.HelpDesk.Framework.SelfHost.Configuration;
    using Dratavo.HelpDesk.Utility.Admin.Framework.Certificates;

    /// <summary>
    /// The REST APIs ("restApis" section) of a HelpDesk configuration.
    /// </summary>
    public interface IHelpDeskConfigModel
    {
        RestApiConfigCollection RestApis { get; }
    }

    /// <summary>
    /// The configuration being edited by the pages, saved when they are applied.
    /// </summary>
    public interface IMutableHelpDeskConfig
    {
        string FullyQualifiedDomainName { get; }

        IHelpDeskConfigModel RestApis { get; }

        /// <summary>
        /// The one HTTPS port all services share, or null when they do not agree on one.
        /// </summary>
        int? GetConsolidatedPortNumber();

        void SetPortNumber(int portNumber);

        void SetCertificateProvider(ICertificateProvider certificateProvider);
    }

    /// <summary>
    /// The configuration the running HelpDesk uses; the health checks test against it.
    /// </summary>
    public interface ILiveHelpDeskConfig : IHelpDeskConfigModel
    {
        FileServerConfig FileServerConfig { get; }

        IEnumerable<ServiceConfigSection> Services { get; }

        Uri WebConsoleUri { get; }
    }

    public class FileServerConfig
    {
        public int Port { get; set; }
    }

    public static class HelpDeskConfigModel
    {
        /// <summary>
        /// The REST API config (in "restApis") through which each service (in "services") is called.
        /// </summary>
        public static readonly IDictionary<string, string> ServiceNameToRestApiNameMap =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "account", "accountRestApi" },
                { "attachment", "attachmentsRestApi" },
                { "email", "emailRestApi" },
                { "search", "searchRestApi" },
                { "ticket", "ticketsRestApi" }
            };
    }
}
