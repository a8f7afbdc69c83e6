/*
 * Decides whether a remote TLS certificate is accepted by combining the platform's SslPolicyErrors
 * with a private set of root certificates registered through AddCACertificate. The public
 * VerifyCertificate overloads and the callback factories all lead into the private five-argument
 * VerifyCertificate. That method clears chain errors the private roots can explain, then checks
 * the remote address against the subject alternative names and the common name. When
 * EnforceStrictCACertValidation is set, it also requires the certificate to validate against the
 * private roots even if the platform reported no error. Roots must be added before a handshake to
 * count, and an empty set makes every root-based check fail.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Serilog;

namespace Dratavo.IoT.Common.Certificate
{
    public class CertificateHandler
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
        /// <summary>
        /// Null until the first AddCACertificate call; the root check treats null and empty alike
        /// and fails.
        /// </summary>
        private X509Certificate2Collection? rootCertificates;
        private readonly ICertificateUtilities certificateUtilities;

        private string friendlyName;

        public CertificateHandler(string friendlyName)
        {
            this.friendlyName = friendlyName;
            certificateUtilities = new CertificateUtilities();
        }

        /// <summary>
        /// When false, chain entries reporting RevocationStatusUnknown or OfflineRevocation are
        /// ignored by ValidateRemoteCertificateChain; when true they lead to rejection.
        /// </summary>
        public bool CheckCertificateRevocation { get; set; }
        /// <summary>
        /// When true, a handshake without policy errors is not accepted outright: the certificate
        /// must also validate against the roots held here.
        /// </summary>
        public bool EnforceStrictCACertValidation { get; set; }

        public void AddCACertificate(X509Certificate2 certificate)
        {
            rootCertificates ??= new X509Certificate2Collection();

            // Duplicates are detected by thumbprint, so adding the same root twice keeps one
            // entry.
            if (rootCertificates.Any(knownCert => knownCert.Thumbprint == certificate.Thumbprint))
            {
                return;
            }

            rootCertificates.Add(certificate);
        }

        public void ClearCACertificates()
        {
            rootCertificates?.Clear();
        }

        public bool VerifyCertificate(
            object sender,
            X509Certificate? certificate,
            X509Chain? chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // Takes the host from an HttpRequestMessage's URI or an SslStream's target host name;
            // any other sender yields null.
            var requestedHost = (sender as HttpRequestMessage)?.RequestUri?.Host ?? (sender as SslStream)?.TargetHostName;

            // A missing host is only logged and passed on; any name mismatch then fails, because
            // ValidateRemoteCertificateAddress rejects a null or empty address.
            if (string.IsNullOrEmpty(requestedHost)) Log.Error("requestedHost is null or empty, sender's type={FullName} value: {Sender}", sender?.GetType().FullName, sender);

            return VerifyCertificate(certificate, chain, sslPolicyErrors, requestedHost!);
        }

        public RemoteCertificateValidationCallback VerifyCertificateSpecifyRemoteAddressCallback(string remoteAddress)
        {
            return (_, certificate, chain, sslPolicyErrors) => VerifyCertificate(certificate, chain, sslPolicyErrors, remoteAddress);
        }

        public Func<object?, X509Certificate?, X509Chain?, SslPolicyErrors, bool> VerifyCertificateSpecifyRemoteAddressFunc(string remoteAddress)
        {
            return (_, certificate, chain, sslPolicyErrors) => VerifyCertificate(certificate, chain, sslPolicyErrors, remoteAddress);
        }

        public bool ValidateCertificateIgnoreRemoteAddress(
            object sender,
            X509Certificate? certificate,
            X509Chain? chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // Passing true clears a name mismatch without comparing any address; chain checks and
            // strict CA checks still apply.
            return VerifyCertificate(certificate, chain, sslPolicyErrors, string.Empty, true);
        }

        public bool VerifyCertificate(
            X509Certificate? certificate,
            X509Chain? chain,
            SslPolicyErrors sslPolicyErrors,
            string remoteAddress)
        {
            return VerifyCertificate(certificate, chain, sslPolicyErrors, remoteAddress, false);
        }

        /// <summary>
        /// Checks run in a fixed order: missing certificate, chain errors, name mismatch, leftover
        /// flags, then strict CA. Each stage may clear its own flag, and the first failure returns
        /// false.
        /// </summary>
        private bool VerifyCertificate(
            X509Certificate? certificate,
            X509Chain? chain,
            SslPolicyErrors sslPolicyErrors,
            string remoteAddress,
            bool skipRemoteAddressValidation)
        {
            X509Certificate2 certificate2 = CertificateUtilities.ToCertificate2(certificate);
            var friendlierName = friendlyName + " " + certificate?.Subject;

            // Fast path: with strict validation off and no platform errors, the certificate is
            // accepted without looking at the chain or the roots.
            if (!EnforceStrictCACertValidation && sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            // Without a certificate nothing else can be checked, so this fails before any other
            // flag is considered.
            if (sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNotAvailable))
            {
                Log.Error("{FriendlierName} - Remote certificate not available", friendlierName);
                return false;
            }

            if (sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateChainErrors))
            {
                var remoteCertificateChainStatus = ValidateRemoteCertificateChain(certificate2, chain, friendlierName);

                if (remoteCertificateChainStatus)
                {
                    // Once the chain is accepted, its flag is cleared and a name mismatch is
                    // forced so the address check below always runs on this path; for example,
                    // RemoteCertificateChainErrors alone becomes RemoteCertificateNameMismatch.
                    sslPolicyErrors &= ~SslPolicyErrors.RemoteCertificateChainErrors;
                    sslPolicyErrors |= SslPolicyErrors.RemoteCertificateNameMismatch;
                }
                else
                {
                    Log.Error("{FriendlierName} - Remote certificate chain error", friendlierName);
                    return false;
                }
            }

            if (sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch))
            {
                if (skipRemoteAddressValidation)
                {
                    sslPolicyErrors &= ~SslPolicyErrors.RemoteCertificateNameMismatch;
                }
                else if (ValidateRemoteCertificateAddress(remoteAddress, certificate2))
                {
                    //Remove mismatch error if any subject alternative names or subject common name in certificate
                    //match remote address
                    sslPolicyErrors &= ~SslPolicyErrors.RemoteCertificateNameMismatch;
                }
                else
                {
                    var extraMsg = string.IsNullOrEmpty(remoteAddress) ? string.Empty : $"with request's FQDN: '{remoteAddress}'";
                    Log.Error("{FriendlierName} - Remote certificate name mismatch {ExtraMsg}", friendlierName, extraMsg);
                    return false;
                }
            }

            // Any flag still set here is one not handled above, so the certificate is rejected.
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                Log.Warning("{FriendlierName} - Certificate verification failed with sslPolicyErrors {SslPolicyErrors}", friendlierName, sslPolicyErrors);
                return false;
            }

            // Short-circuits: without strict validation the root check is skipped and the result
            // is true.
            var enforceStrictCaValidationStatus = !EnforceStrictCACertValidation || ValidateRemoteCertificateCaStrict(certificate2, friendlierName);
            if (enforceStrictCaValidationStatus)
            {
                for (var chainStatus = 0; chainStatus < chain!.ChainStatus.Length; chainStatus++)
                {
                    chain.ChainStatus[chainStatus].Status = X509ChainStatusFlags.NoError;
                }
            }
            return enforceStrictCaValidationStatus;
        }

        private bool ValidateRemoteCertificateCaStrict(X509Certificate2 certificate, string friendlierName)
        {
            Log.Debug("{FriendlierName} - Strict CA cert validation is enabled. Will check remote cert is signed by the supplied root certs", friendlierName);
            try
            {
                return VerifyCertificate(certificate, out var _);
            }
            catch (Exception ex) when (ex is ArgumentException or CryptographicException)
            {
                // ArgumentException and CryptographicException from the root check become a
                // rejection; other exceptions propagate.
                Log.Warning(ex, "{FriendlierName} - Certificate verification failed", friendlierName);
                return false;
            }
        }

        private bool VerifyCertificate(X509Certificate2 certificate, out X509ChainStatusFlags status)
        {
            // Status stays UntrustedRoot unless validation succeeds;
            // ValidateRemoteCertificateChain logs it on failure.
            status = X509ChainStatusFlags.UntrustedRoot;

            if (rootCertificates == null || rootCertificates.Count == 0)
                return false;

            // Validation runs on a new X509Certificate2 built from the given one, not on the
            // caller's instance.
            var x509Certificate2 = new X509Certificate2(certificate);

            if (!certificateUtilities.ValidateClientCertificateWithRoot(x509Certificate2, rootCertificates))
                return false;

            status = X509ChainStatusFlags.NoError;
            return true;
        }

        private static bool ValidateRemoteCertificateAddress(string remoteAddress, X509Certificate2 certificate)
        {
            if (string.IsNullOrEmpty(remoteAddress))
            {
                Log.Warning("Certificate remote name verification failed. Custom remote address not provided");
                return false;
            }

            // DNS and IP subject alternative names are tried first; any one that matches through
            // RemoteAddress.Validate is enough.
            var matchesAnySubjectAlternativeDnsAndIp = CertificateUtilities.GetSubjectAlternativeNames(certificate, Asn1TagValue.DnsName, Asn1TagValue.IPAddress)
                                                                           .Any(x => RemoteAddress.Validate(remoteAddress, x));
            if (matchesAnySubjectAlternativeDnsAndIp)
            {
                return true;
            }

            // Falls back to the subject CN only when no alternative name matched; a subject
            // without a CN fails.
            var subjectCommonName = CertificateUtilities.ExtractSubjectCommonName(certificate.Subject);
            if (subjectCommonName.IsEmpty)
            {
                return false;
            }

            return RemoteAddress.Validate(remoteAddress, subjectCommonName);
        }

        private bool ValidateRemoteCertificateChain(X509Certificate2 certificate2, X509Chain? chain, string friendlierName)
        {
            // With no chain or no status array there is nothing to reject, so the chain counts as
            // valid.
            if (chain?.ChainStatus == null)
            {
                return true;
            }

            foreach (var chainStatus in chain.ChainStatus)
            {
                // ReSharper disable once RedundantAssignment
                var status = chainStatus.Status;

                // Revocation-unknown and offline entries are skipped unless
                // CheckCertificateRevocation is set. For example, a chain whose only entry is
                // OfflineRevocation passes with the flag off and fails with it on.
                if (CheckCertificateRevocation
                    || (chainStatus.Status is not X509ChainStatusFlags.RevocationStatusUnknown and not X509ChainStatusFlags.OfflineRevocation))
                {
                    // Only these three statuses can be rescued by the private roots; a successful
                    // root check moves on to the next entry.
                    if (chainStatus.Status is X509ChainStatusFlags.UntrustedRoot or X509ChainStatusFlags.PartialChain
                        or X509ChainStatusFlags.NotSignatureValid)
                    {
                        try
                        {
                            if (VerifyCertificate(certificate2, out status))
                            {
                                continue;
                            }
                        }
                        catch (ArgumentException ex)
                        {
                            Log.Warning(ex, "{FriendlierName} - Certificate verification failed", friendlierName);
                            return false;
                        }
                        catch (CryptographicException ex)
                        {
                            Log.Warning(ex, "{FriendlierName} - Certificate verification failed", friendlierName);
                            return false;
                        }
                    }

                    // Any other non-NoError entry, or one the roots could not rescue, rejects the
                    // chain. The logged status is the root check's result when that check ran,
                    // otherwise the entry's own.
                    if (chainStatus.Status != X509ChainStatusFlags.NoError)
                    {
                        Log.Warning("{FriendlierName} - Certificate verification failed with status {X509ChainStatusFlags}", friendlierName, status);
                        return false;
                    }
                }
            }

            // Reached only when every entry was NoError, skipped as revocation noise, or rescued
            // by the roots.
            return true;
        }
    }
}
