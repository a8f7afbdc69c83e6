namespace Dratavo.Identity.Resources.Model
{
    /// <summary>
    /// Response class for Integrated Provider Configuration API.
    /// </summary>
    public class IntegratedProvidersConfigurationResponse
    {
        /// <summary>
        /// Gets or sets the list of integrated provider configurations.
        /// </summary>
        /// <value>The list of integrated provider configurations.</value>
        public List<IntegratedProviderConfiguration> AllowedProviders { get; set; }
    }
}
