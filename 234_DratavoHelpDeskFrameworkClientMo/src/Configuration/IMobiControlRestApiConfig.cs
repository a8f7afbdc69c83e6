/*
 * Adds a help desk security support flag to the shared REST API settings contract.
 */
using Dratavo.HelpDesk.Framework.Security.Models;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Configuration
{
    public interface IMobiControlRestApiConfig : IRestApiConfig
    {
        bool SupportsHelpDeskSecurity { get; set; }
    }
}
