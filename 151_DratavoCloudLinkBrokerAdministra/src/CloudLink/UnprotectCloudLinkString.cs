/*
 * Decrypts an encrypted cloud link string with the default crypto provider and writes the plain
 * text to the pipeline. The input is wrapped in a StringEnvelope first; if the envelope yields no
 * value, the cmdlet fails without writing any output.
 */
using System.Management.Automation;
using Dratavo.NetStandard;
using Dratavo.NetStandard.Abstractions;
using Dratavo.NetStandard.Abstractions.Cryptography;
using Dratavo.NetStandard.Cryptography;
using Dratavo.NetStandard.PowerShell;

namespace Dratavo.CloudLink.Broker.Administration.CloudLink;

/// <summary>Decrypts a cloud link string.</summary>
[Cmdlet(VerbsSecurity.Unprotect, "CloudLinkString", SupportsShouldProcess = true)]
public sealed class UnprotectCloudLinkString : BaseShouldProcessCmdlet
{
    public UnprotectCloudLinkString()
        : base(Listeners.FileAuditListener, "CloudLink String")
    {
    }

    /// <summary>Encrypted string.</summary>
    [Parameter(Mandatory = true, Position = 0)]
    [ValidateNotNullOrEmpty]
    public string EncryptedString { get; set; }

    /// <inheritdoc />
    public override void CommandLineArgumentsForLogging(ICommandLineBuilder builder)
    {
        // The encrypted input is logged; the decrypted output is not.
        builder.Add(() => EncryptedString);
    }

    /// <inheritdoc />
    protected override Result OperationImplementation()
    {
        var envelope = new StringEnvelope(EncryptedString);

        // A null envelope Value ends the command with Failed and no message.
        if (envelope?.Value == null)
        {
            return Result.Failed;
        }

        var cryptoProvider = CryptoProviderFactory.CreateDefaultCryptoProvider();
        // The decrypted text is the cmdlet's output object, so it can be piped or assigned.
        WriteObject(cryptoProvider.DecryptText(envelope.Value));
        return Result.Succeeded;
    }
}
