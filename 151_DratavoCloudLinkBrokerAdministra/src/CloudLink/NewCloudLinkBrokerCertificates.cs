/*
 * Generates a fresh self-signed RSA certificate for token signing and writes it, encrypted, into
 * the broker's JSON settings file. One certificate is created per run and exported twice: the
 * public part goes under the token-validation section and the PFX with the private key goes under
 * the token-signing section. Because both exports come from the same certificate, the validator
 * and the signer always match after a run. The certificate password is encrypted once and stored
 * beside each export. Before the operation runs, validation requires the settings file to exist.
 */
using System.Management.Automation;
using System.Security.Cryptography.X509Certificates;
using Dratavo.NetCore.X509;
using Dratavo.NetStandard;
using Dratavo.NetStandard.Abstractions;
using Dratavo.NetStandard.Abstractions.Cryptography;
using Dratavo.NetStandard.Cryptography;
using Dratavo.NetStandard.Json;
using Dratavo.NetStandard.PowerShell;

namespace Dratavo.CloudLink.Broker.Administration.CloudLink;

/// <summary>.insert certificates to cloud link broker json config.</summary>
[Cmdlet(VerbsCommon.New, "CloudLinkBrokerCertificates", SupportsShouldProcess = true)]
public sealed class NewCloudLinkBrokerCertificates : BaseShouldProcessCmdlet, IAppSettingsHolder
{
    /// <summary>
    /// Audit entries for this cmdlet go to the file audit listener under the "Cloud Link Broker
    /// Configuration" label.
    /// </summary>
    public NewCloudLinkBrokerCertificates()
        : base(Listeners.FileAuditListener, "Cloud Link Broker Configuration")
    {
    }

    /// <summary>Path to the file holding json configuration for the service.</summary>
    [Parameter(Mandatory = true, Position = 0)]
    [ValidateNotNullOrEmpty]
    public string AppSettingsFilePath { get; set; }

    /// <summary>Certificate password.</summary>
    [Parameter(Mandatory = true, Position = 1)]
    [ValidateNotNullOrEmpty]
    public string Password { get; set; }

    /// <inheritdoc />
    public override void CommandLineArgumentsForLogging(ICommandLineBuilder builder)
    {
        // Only the path is logged; Password is left out of the command-line log.
        builder.Add(() => AppSettingsFilePath);
    }

    /// <inheritdoc />
    protected override void AdditionalValidation(IValidationBuilder builder)
    {
        // Ensures the settings file exists before OperationImplementation tries to modify it.
        builder.AppSettingsExists(this);
    }

    /// <inheritdoc />
    protected override Result OperationImplementation()
    {
        // The key usage is limited to digital signature, which is all token signing needs; the
        // extension is marked non-critical.
        var certificate = X509Factory.CreateDefaultBuilder("Cloud Link Authorization")
            .WithNonCriticalKeyUsage(X509KeyUsageFlags.DigitalSignature)
            .BuildSelfSignedRsa();
        var cryptoProvider = CryptoProviderFactory.CreateDefaultCryptoProvider();
        // The encrypted password is computed once and shared by both containers written below.
        var passwordData = cryptoProvider.EncryptText(Password);

        // The helper writes one container, a Certificate value and a Password value, under the
        // given section path, using the certificate and provider captured from the enclosing
        // method.
        void UpdateCertContainer(IJsonModificationBuilder builder, X509ContentType contentType, string[] path)
        {
            // The certificate is exported in the requested format, protected with the plain
            // Password, Base64-encoded and then encrypted before it is stored.
            builder.UpdateValueWithPath(cryptoProvider.EncryptText(Convert.ToBase64String(certificate.Export(contentType, Password))), Combine("Certificate"));
            builder.UpdateValueWithPath(passwordData, Combine("Password"));

            // Path segments are joined with colons, for example
            // {"AuthorizationConfiguration","TokenSignatureValidationCertificate"} plus "Password"
            // gives "AuthorizationConfiguration:TokenSignatureValidationCertificate:Password".
            // Union removes duplicates, so a token equal to an existing segment would not be
            // appended.
            string Combine(string token) => string.Join(":", path.Union(new[] { token }));
        }

        // Both containers are updated inside one modification callback on the file.
        JsonModificationUtils.ModifyJsonFile(AppSettingsFilePath, builder =>
        {
            // Embed the public authentication service certificate used to validate token signatures
            UpdateCertContainer(builder, X509ContentType.Cert, new[] { "AuthorizationConfiguration", "TokenSignatureValidationCertificate" });

            // Embed authentication service certificate with private key to the authentication service
            UpdateCertContainer(builder, X509ContentType.Pfx, new[] { "AuthorizationServiceConfiguration", "TokenSigningCertificate" });
        });

        return Result.Succeeded;
    }
}
