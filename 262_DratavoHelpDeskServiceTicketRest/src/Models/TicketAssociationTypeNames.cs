/*
 * Defines the association type names as string constants, each written in lowercase without spaces
 * or separators.
 */
namespace Dratavo.HelpDesk.Service.Ticket.RestApi.Models
{
    public static class TicketAssociationTypeNames
    {
        public const string Related = "related";

        public const string BlockedBy = "blockedby";

        public const string Blocking = "blocking";

        public const string Resolves = "resolves";

        public const string ResolvedBy = "resolvedby";
    }
}
