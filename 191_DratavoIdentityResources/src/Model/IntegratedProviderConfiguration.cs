using Dratavo.Identity.Resources.Enums;

namespace Dratavo.Identity.Resources.Model
{
    /// <summary>
    /// Class for Integrated Provider Configuration.
    /// </summary>
    public class IntegratedProviderConfiguration
    {
        /// <summary>
        /// Gets or sets the unique identifier for the configuration.
        /// </summary>
        /// <value>The unique identifier for the configuration.</value>
        public string EntityId { get; set; }

        /// <summary>
        /// Gets or sets the API DNS name.
        /// </summary>
        /// <value>The API DNS name.</value>
        public string ApiDNSName { get; set; }

        /// <summary>
        /// Gets or sets the URI for the authorization server root.
        /// </summary>
        /// <value>The URI for the authorization server root.</value>
        public string AuthorizationServerRootUri { get; set; }

        /// <summary>
        /// Gets or sets the list of dynamic registration endpoints.
        /// </summary>
        /// <value>The list of dynamic registration endpoints.</value>
        public List<ApplicationDynamicRegistrationEndPoints> DynamicRegistrationEndPoints { get; set; } = [];

        /// <summary>
        /// Gets or sets the type of the integrated applications.
        /// </summary>
        /// <value>The type of the integrated applications.</value>
        public IntegratedApplicationsTypeEnum ApplicationType { get; set; }

        /// <summary>
        /// Gets or sets the reference id of the application
        /// </summary>
        public string ApplicationReferenceId { get; set; }

        /// <summary>
        /// Gets or sets the name of the application
        /// </summary>
        public string ApplicationName { get; set; }
    }
}
