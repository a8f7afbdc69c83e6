/*
 * Passes a fixed five-minute time span to the generic ResponseCache base.
 */
namespace Dratavo.IoT.ManagementServer.Services.Ldap
{
    public class LdapResponseCache<T> : ResponseCache<T> where T : class
    {
        public LdapResponseCache() : base(TimeSpan.FromMinutes(5))
        {
        }
    }
}
