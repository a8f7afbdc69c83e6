/*
 * Caches LDAP responses for five minutes through the base ResponseCache.
 */
namespace Dratavo.Connect.ManagementServer.Services.Ldap;

public class LdapResponseCache<T> : ResponseCache<T> where T : class
{
	public LdapResponseCache() : base(TimeSpan.FromMinutes(5))
	{
	}
}
