/*
 * Holds the attribute name under which the root DSE reports the default naming context.
 */
namespace Dratavo.IoT.ManagementServer.Services.Ldap
{
    public class RootDseAttributes
    {
        public RootDseAttributes(string defaultNamingContextAttributeName)
        {
            DefaultNamingContextAttributeName = defaultNamingContextAttributeName;
        }

        public string DefaultNamingContextAttributeName { get; }
    }
}
