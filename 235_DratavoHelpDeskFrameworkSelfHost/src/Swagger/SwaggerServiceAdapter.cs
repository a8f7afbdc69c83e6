namespace Dratavo.HelpDesk.Framework.SelfHost.Swagger
{
    using System;
    using System.Collections.Generic;
    using Dratavo.HelpDesk.Framework.Security.Clients;

    /// <summary>
    /// Describes, for the API documentation, the routes a service adapter middleware passes to another service.
    /// </summary>
    public class SwaggerServiceAdapter
    {
        public string Name { get; set; }

        public Func<IRestApiConnection> GetConnection { get; set; }

        public bool RemoveVendorExtension { get; set; }

        public string DestinationApiVersion { get; set; }

        public IEnumerable<SwaggerServiceAdapterMapping> Mappings { get; set; }
    }

    /// <summary>
    /// One documented route: the host's path and the other service's path it is answered by.
    /// </summary>
    public class SwaggerServiceAdapterMapping
    {
        public string Name { get; set; }

        public string SourcePath { get; set; }

        public string DestinationPath { get; set; }

        public bool MapSubRoutes { get; set; }

        /// <summary>
        /// Whether the mapped route is internal to the HelpDesk (marked x-dratavo-internal in the Swagger document).
        /// </summary>
        public bool IsInternal { get; set; }

        public Type DestinationResponseType { get; set; }

        public IEnumerable<string> HiddenDestinationParameters { get; set; }
    }
}
