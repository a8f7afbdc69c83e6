namespace Dratavo.CloudLink.Agent
{
    using System;
    using System.IdentityModel.Claims;
    using System.Linq;
    using System.ServiceModel;
    using Dratavo.CloudLink.Abstractions.LegacyContracts.Configuration;

    /// <summary>
    /// Lets a WCF call through only when the caller presents the configured client certificate (by thumbprint) or
    /// is the configured user.
    /// </summary>
    public class AgentServiceAuthorizationManager : ServiceAuthorizationManager
    {
        private readonly IServiceAuthorizationConfiguration _configuration;

        public AgentServiceAuthorizationManager(IServiceAuthorizationConfiguration configuration)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        protected override bool CheckAccessCore(OperationContext operationContext)
        {
            var securityContext = operationContext.ServiceSecurityContext;
            if (securityContext == null)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(_configuration.CertificateThumbprint) &&
                securityContext.AuthorizationContext.ClaimSets.OfType<X509CertificateClaimSet>()
                    .Any(claims => string.Equals(claims.X509Certificate.Thumbprint, _configuration.CertificateThumbprint, StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }

            return !string.IsNullOrEmpty(_configuration.UserName) && securityContext.PrimaryIdentity != null &&
                   string.Equals(securityContext.PrimaryIdentity.Name, _configuration.UserName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
