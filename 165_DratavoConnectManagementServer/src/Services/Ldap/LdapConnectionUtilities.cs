/*
 * Builds System.DirectoryServices.Protocols LDAP connections from a stored configuration and turns
 * account names into credentials. Construct sets the server endpoint, the session encryption
 * options, the authentication type, a two-minute timeout and a NetworkCredential without binding;
 * BindSetProtocolVersion then binds and sets protocol version 3. Under SSL the server certificate
 * is either accepted outright, checked against a supplied root certificate through
 * CertificateHandler, or left to the default check, as the configuration decides.
 * ParseUserAccountName strips an optional "expression:" prefix and splits domain or UPN forms for
 * ParseCredential.
 */
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using System;
using System.DirectoryServices.Protocols;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Connect.ManagementServer.Services.Ldap;

public static class LdapConnectionUtilities
{
    private static readonly Serilog.ILogger Log = new LazyLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Matched without regard to case and removed only from the working copy used for the domain
    /// split.
    /// </summary>
    public const string ExpressionPrefix = "expression:";

    public static LdapConnection Construct(LdapConnectionConfiguration connectionConfiguration)
    {
        Log.Debug("Creating LDAP connection from configuration {ConnectionConfigurationId}", connectionConfiguration.Id);

        var dirIdentifier = new LdapDirectoryIdentifier(connectionConfiguration.Server, connectionConfiguration.Port);

        var connection = new LdapConnection(dirIdentifier);

        // Encryption is configured before the authentication type and credential are set.
        ConfigureSsl(connection, connectionConfiguration);

        // At this point we are setting the authentication type
        // the reference for authentication types can be found at : https://msdn.microsoft.com/en-us/library/system.directoryservices.protocols.authtype(v=vs.110).aspx
        // the reference for underlying ISAM_AUTH_TYPE can be found at : https://msdn.microsoft.com/en-us/library/windows/desktop/ms677601(v=vs.85).aspx
        connection.AuthType = connectionConfiguration.DirectoriesAuthenticationType switch
        {
            DirectoriesAuthenticationType.Anonymous => AuthType.Anonymous,
            DirectoriesAuthenticationType.Simple => AuthType.Basic,
            DirectoriesAuthenticationType.Negotiate => AuthType.Negotiate,
            _ => AuthType.Negotiate,
        };

        connection.Timeout = TimeSpan.FromMinutes(2);
        // Null for anonymous configurations.
        connection.Credential = ParseCredential(connectionConfiguration);

        return connection;
    }

    /// <summary>
    /// Binds first; the protocol version is set on the session options only after Bind returns.
    /// </summary>
    public static void BindSetProtocolVersion(this LdapConnection connection)
    {
        connection.Bind();

        connection.SessionOptions.ProtocolVersion = 3;
    }

    /// <summary>
    /// Anonymous yields no credential. Domain accounts pass the split user and domain, while other
    /// kinds pass the stored UserName with no domain. Example: "svc@corp" parses as Domain, so the
    /// result is user "svc@corp" with domain "corp".
    /// </summary>
    private static NetworkCredential? ParseCredential(LdapConnectionConfiguration connectionConfiguration)
    {
        if (connectionConfiguration.DirectoriesAuthenticationType == DirectoriesAuthenticationType.Anonymous)
        {
            return default;
        }

        var userModel = ParseUserAccountName(connectionConfiguration.UserName);

        return userModel.AccountType != EUserAccountType.Domain
            ? new NetworkCredential(userModel.UserName, connectionConfiguration.UserPassword)
            : new NetworkCredential(userModel.UserName, connectionConfiguration.UserPassword, userModel.DomainName);
    }

    public static UserAccountInfo ParseUserAccountName(string? accountName)
    {
        // UserName defaults to the full input, prefix included; only the slash branch replaces it.
        var userAccount = new UserAccountInfo()
        {
            AccountType = EUserAccountType.NameOnly,

            DomainName = string.Empty,
            UserName = accountName ?? string.Empty,
        };

        if (string.IsNullOrEmpty(accountName))
        {
            return userAccount;
        }

        var username = accountName;
        if (accountName.StartsWith(ExpressionPrefix, StringComparison.OrdinalIgnoreCase))
        {
            username = accountName[ExpressionPrefix.Length..];
        }

        // Backslashes become slashes so that "corp\svc" and "corp/svc" are split the same way.
        var usernameToTest = username.Replace(@"\", "/");

        // Determine whether username contains a domain
        if (usernameToTest.Contains("/"))
        {
            var accountSegments = usernameToTest.Split('/');
            // Only exactly one separator counts; for example "a/b/c" keeps the NameOnly defaults.
            if (accountSegments.Length == 2)
            {
                userAccount.UserName = accountSegments[1];
                userAccount.DomainName = accountSegments[0];
                userAccount.AccountType = EUserAccountType.Domain;
            }
        }

        if (usernameToTest.Contains("@"))
        {
            var accountSegments = usernameToTest.Split('@');
            if (accountSegments.Length == 2)
            {
                userAccount.DomainName = accountSegments[1];

                // If it's a simple domain format username@domain, then it's a domain, otherwise it's a UPN. (username@domain.names )
                userAccount.AccountType = userAccount.DomainName.Contains(".")
                    ? EUserAccountType.Upn
                    : EUserAccountType.Domain;
            }
        }

        return userAccount;
    }

    private static void ConfigureSsl(LdapConnection connection, LdapConnectionConfiguration configuration)
    {
        // Any type other than SSL turns on Sealing for session encryption and skips all
        // certificate handling.
        if (configuration.DirectoriesEncryptionType != DirectoriesEncryptionType.Ssl)
        {
            connection.SessionOptions.Sealing = true;

            return;
        }

        connection.SessionOptions.SecureSocketLayer = true;

        if (configuration.AcceptUntrustedCertificate)
        {
            // Every server certificate is accepted, and the root PEM is not consulted.
            connection.SessionOptions.VerifyServerCertificate = (_, _) => true;
            return;
        }

        // Without a root PEM no callback is set, so the library's default verification applies.
        if (!string.IsNullOrWhiteSpace(configuration.RootCertificatePem))
        {
            var customRootCertificate = X509Certificate2.CreateFromPem(configuration.RootCertificatePem);

            connection.SessionOptions.VerifyServerCertificate =
                (ldapConnectionSsl, certificate) => ValidateServerCertificate(ldapConnectionSsl, certificate, customRootCertificate);
        }
    }

    private static bool ValidateServerCertificate(
        LdapConnection connection,
        X509Certificate certificate,
        X509Certificate2 customRootCertificate)
    {
        Log.Debug("Verifying SSL for LDAP Connection");

        // A server that sends no certificate fails verification.
        if (certificate == null)
        {
            Log.Debug("No certificate received from the LDAP server. SSL failure");
            return false;
        }

        var cert = new X509Certificate2(certificate);
        var sslPolicyErrors = default(SslPolicyErrors);

        var chain = new X509Chain();
        // Revocation is checked offline only, across the whole chain, at local current time; a
        // failed build adds the chain-error flag.
        chain.ChainPolicy.RevocationMode = X509RevocationMode.Offline;
        chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
        chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
        chain.ChainPolicy.VerificationTime = DateTime.Now;
        chain.ChainPolicy.UrlRetrievalTimeout = TimeSpan.FromMinutes(1);

        if (!chain.Build(cert))
        {
            sslPolicyErrors |= SslPolicyErrors.RemoteCertificateChainErrors;
        }

        // Added on every call, whatever the chain build gave, so the handler always receives this
        // flag along with any chain error and the server name to judge it against.
        sslPolicyErrors |= SslPolicyErrors.RemoteCertificateNameMismatch;

        var handler = new Common.Certificate.CertificateHandler("LDAP SSL Handler");

        if (customRootCertificate != null)
        {
            handler.AddCACertificate(customRootCertificate);
        }

        // Construct passes a single server, so the first entry is the configured Server value.
        var serverName = ((LdapDirectoryIdentifier)connection.Directory).Servers[0];
        var result = handler.VerifyCertificate(cert, chain, sslPolicyErrors, serverName);

        Log.Debug("LDAP Connection SSL status: {Result}", result);

        return result;
    }
}
