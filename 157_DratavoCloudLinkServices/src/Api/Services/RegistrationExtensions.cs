/*
 * Registers the LDAP connection hash provider and repository with Unity.
 */
using Unity;
using Dratavo.CloudLink.Services.Api.Services.Implementation;

namespace Dratavo.CloudLink.Services.Api.Services
{
    public static class RegistrationExtensions
    {
        public static void RegisterInternalServices(this IUnityContainer container)
        {
            container.RegisterType<ILdapConnectionHashProvider, LdapConnectionHashProvider>();
            // Registered without a lifetime, so Unity creates a new instance on each resolve.
            // Stored connections survive because the repository's cache is static.
            container.RegisterType<ILdapConnectionInfoRepository, LdapConnectionInfoRepository>();
        }
    }
}
