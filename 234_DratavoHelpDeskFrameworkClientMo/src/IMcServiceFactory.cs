using Dratavo.HelpDesk.Framework.Security.Models;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl
{
    /// <summary>
    /// Builds a public service for one API configuration.
    /// </summary>
    public interface IMcServiceFactory
    {
        /// <summary>
        /// Creates the mc service.
        /// </summary>
        /// <param name="mcApiConfig">The MC API configuration.</param>
        /// <returns>MC service.</returns>
        IMcPublicService CreateMcPublicService(IRestApiConfig mcApiConfig);
    }
}
