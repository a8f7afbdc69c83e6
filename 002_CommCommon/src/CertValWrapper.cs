using Serilog;
using Dratavo.Connect.Common.Certificate;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace CommCommon;

// wraps the comm certificate validation callback to add log information and
//    allow custom validation
// created and used by ConnectClient and ConnectServer

internal class CertValWrapper
{
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    internal string? name;
    internal RemoteCertificateValidationCallback? actualCallback;
    /// <summary>
    /// Runs for each remote certificate on both client and server; the sender is a client only on
    /// outgoing connections, so the endpoint log is optional.
    /// </summary>
    internal bool CertCallback(object sender, X509Certificate? certificate,
                                           X509Chain? chain,
                                           SslPolicyErrors sslPolicyErrors)
    {
        if (sender is Dratavo.Comm.Client client)
            Log.Information("{Name} cert callback for {CliRemoteEndPointAsString}", name, client.RemoteEndPointAsString);

        if (certificate != null)
            Log.Information("{Name} validating {GetCertInfoForLog}", name, CertificateUtilities.GetCertInfoForLog(certificate));

        // if the client has provided a validation callback, call it
        if (actualCallback != null)
        {
            Log.Information("{Name} Calling custom cert validation...", name);
            // A custom callback fully replaces the default rule, so its result is returned as is
            // and policy errors are neither logged nor rejected here.
            return actualCallback(sender, certificate, chain, sslPolicyErrors);
        }

        // if there are no errors, approve the cert
        if (sslPolicyErrors == SslPolicyErrors.None)
        {
            Log.Information("{Name} Certificate validation No errors", name);
            return true;
        }

        Log.Warning("{Name} Certificate validation Errors {SslPolicyErrors}", name, sslPolicyErrors);

        // if there are errors and we know about the chain - log them
        if (chain != null)
            foreach (X509ChainStatus chainStatus in chain.ChainStatus)
                Log.Warning("{X509ChainStatusFlags} - {CStatusInformation}", chainStatus.Status, chainStatus.StatusInformation);

        return false;
    }
}
