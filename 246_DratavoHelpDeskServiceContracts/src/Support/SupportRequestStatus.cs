/*
 * String status values for support requests. They are static readonly rather than const, so they
 * cannot appear in switch case labels.
 */
namespace Dratavo.HelpDesk.Service.Contracts.Support
{
    public static class SupportRequestStatus
    {
        public static readonly string Open = "open";
        public static readonly string InProgress = "inprogress";
        public static readonly string Cancelled = "cancelled";
        public static readonly string Resolved = "resolved";
    }
}
