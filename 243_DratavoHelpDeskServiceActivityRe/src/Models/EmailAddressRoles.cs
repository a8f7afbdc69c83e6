/*
 * Defines a single lowercase string constant naming the recipient role for email addresses.
 */
namespace Dratavo.HelpDesk.Service.Activity.RestApi.Models
{
    public static class EmailAddressRoles
    {
        public const string Recipient = "recipient";
    }
}
