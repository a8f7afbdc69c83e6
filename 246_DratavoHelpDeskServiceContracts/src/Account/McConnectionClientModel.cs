/*
 * Extends an MC connection description with an integer API client id.
 */
namespace Dratavo.HelpDesk.Service.Contracts.Account
{
    public class McConnectionClientModel : McConnectionModel
    {
        public int McApiClientId { get; set; }
    }
}
