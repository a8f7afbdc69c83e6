/*
 * Creates a new McPublicServiceClient from the given REST API config on every call and returns it
 * as IMcPublicService; nothing is cached or shared between calls.
 */
using Dratavo.HelpDesk.Framework.Security.Models;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl
{
    /// <inheritdoc />
    public class McServiceFactory : IMcServiceFactory
    {
        /// <inheritdoc />
        [ExcludeFromCodeCoverage]
        public IMcPublicService CreateMcPublicService(IRestApiConfig mcApiConfig)
        {
            return new McPublicServiceClient(mcApiConfig);
        }
    }
}
