/*
 * Pairs a security user id with a security role id; it has no key property of its own.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Views
{
    public class ViewSecurityUserEffectiveSecurityRole
    {

        public int SecurityUserId
        {
            get; set;
        }

        public int SecurityRoleId
        {
            get; set;
        }

    }

}
