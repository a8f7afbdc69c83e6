/*
 * View row pairing a security user id with an effective security role id.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Views
{
    public class ViewSecurityUserEffectiveSecurityRole
    {
        public int SecurityUserId { get; set; }

        public int SecurityRoleId { get; set; }
    }
}
