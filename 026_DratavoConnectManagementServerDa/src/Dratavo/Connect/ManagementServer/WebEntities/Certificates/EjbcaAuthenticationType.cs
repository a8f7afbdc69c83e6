using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Connect.ManagementServer.WebEntities.Certificates
{
    /// <summary>
    /// Type of Authentication that will by used to authenticate with the ejbca server.
    /// </summary>
    // [ExcludeFromCodeCoverage(Justification = StringConstants.ManagementServer.ExcludeFromCodeCoverageDtoJustification)]: .NET allows this attribute on no enum.
    public enum EjbcaAuthenticationType
    {
        /// <summary>
        /// Sign in to the EJBCA server with a user name and password only.
        /// </summary>
        UserNamePassword,
        /// <summary>
        /// Sign in with a client certificate only.
        /// </summary>
        Certificate,
        /// <summary>
        /// Send both the client certificate and the user name and password.
        /// </summary>
        CertificateAndUserNamePassword
    }
}
