/*
 * Decides whether a remote TLS certificate is accepted, through callbacks for HttpClient handlers
 * and SslStream. Each public entry point works out which address to check: the request host, the
 * SslStream target, a fixed address, or none. All of them then funnel into one private
 * VerifyCertificate, which works through the platform's SslPolicyErrors flags. A chain error can
 * be forgiven when the certificate validates against roots added with AddCACertificate. A name
 * mismatch is checked against the DNS and IP subject alternative names, then against the subject
 * common name. With EnforceStrictCACertValidation set, even a certificate with no errors must also
 * validate against those roots.
 */
using Serilog;
using Dratavo.Connect.Common.Encryption;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using X509Certificate = System.Security.Cryptography.X509Certificates.X509Certificate;

namespace Dratavo.Connect.Common.Certificate;

public class CertificateHandler
{
	private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

	/// <summary>
	/// Roots registered through AddCACertificate. This stays null until the first add, and root
	/// validation fails outright while it is null or empty.
	/// </summary>
	private X509Certificate2Collection? rootCertificates;
	private readonly ICertificateUtilities certificateUtilities;
	/// <summary>
	/// Prefix for log messages; it is joined with the certificate subject to form friendlierName.
	/// </summary>
	private string friendlyName;

	public CertificateHandler(string friendlyName)
	{
		this.friendlyName = friendlyName;
		certificateUtilities = new CertificateUtilities();
	}

	/// <summary>
	/// When false, RevocationStatusUnknown and OfflineRevocation chain entries are skipped in
	/// ValidateRemoteCertificateChain instead of rejecting the chain.
	/// </summary>
	public bool CheckCertificateRevocation { get; set; } = false;


	/// <summary>
	/// When true, the early accept for certificates with no errors is skipped, and the certificate
	/// must also validate against rootCertificates.
	/// </summary>
	public bool EnforceStrictCACertValidation { get; set; } = false;

	public void AddCACertificate(X509Certificate2 certificate)
	{
		if (rootCertificates == null)
		{
			rootCertificates = new X509Certificate2Collection();
		}

		// Duplicates are detected by thumbprint, so adding the same root twice leaves a single
		// entry.
		if (rootCertificates.Any(knownCert => knownCert.Thumbprint == certificate.Thumbprint))
		{
			return;
		}
		rootCertificates!.Add(certificate);
	}

	public void ClearCACertificates()
	{
		rootCertificates?.Clear();
	}

	public bool VerifyCertificate(
			object? sender,
			X509Certificate? certificate,
			X509Chain? chain,
			SslPolicyErrors sslPolicyErrors)
	{
		// The address to check is the request URI host for HttpClient callbacks and the target
		// host name for SslStream. Any other sender gives null.
		var requestedHost = sender switch
		{
			HttpRequestMessage requestMessage => requestMessage.RequestUri?.Host,
			SslStream sslStream => sslStream.TargetHostName,
			_ => null
		};

		// Verification still goes ahead after this log. A missing host only matters if a name
		// mismatch is reported, and that check then fails in ValidateRemoteCertificateAddress.
		if (string.IsNullOrEmpty(requestedHost))
		{
			Log.Error("requestedHost is null or empty, sender's type={FullName} value: {Sender}", sender?.GetType().FullName, sender);
		}

		return VerifyCertificate(certificate, chain, sslPolicyErrors, requestedHost!, false);
	}

	public RemoteCertificateValidationCallback VerifyCertificateSpecifyRemoteAddressCallback(string remoteAddress)
	{
		// The sender is ignored and the captured address is used instead, for callers whose sender
		// carries no host.
		return (_, certificate, chain, sslPolicyErrors) => VerifyCertificate(certificate, chain, sslPolicyErrors, remoteAddress);

	}

	public Func<object, X509Certificate, X509Chain, SslPolicyErrors, bool> VerifyCertificateSpecifyRemoteAddressFunc(string remoteAddress)
	{
		return (_, certificate, chain, sslPolicyErrors) => VerifyCertificate(certificate, chain, sslPolicyErrors, remoteAddress);
	}

	public bool ValidateCertificateIgnoreRemoteAddress(
			object? sender,
			X509Certificate? certificate,
			X509Chain? chain,
			SslPolicyErrors sslPolicyErrors)
	{
		// An empty address with skipping enabled forgives any name mismatch, while the chain and
		// strict CA checks still run.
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

	private bool VerifyCertificate(
			X509Certificate? certificate,
			X509Chain? chain,
			SslPolicyErrors sslPolicyErrors,
			string remoteAddress,
			bool skipRemoteAddressValidation)
	{
		var certificate2 = CertificateUtilities.ToCertificate2(certificate);
		var friendlierName = friendlyName + " " + certificate?.Subject;
		// Fast path: with strict mode off, a certificate the built-in validator found no fault
		// with is accepted as it is.
		if (!EnforceStrictCACertValidation && sslPolicyErrors == SslPolicyErrors.None)
		{
			return true;
		}

		Log.Debug("Errors from the built-in certificate validator: {SslPolicyErrors}", sslPolicyErrors);

		if (sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNotAvailable))
		{
			Log.Error("{FriendlierName} - Remote certificate not available", friendlierName);
			return false;
		}

		if (sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateChainErrors))
		{
			if (ValidateRemoteCertificateChain(certificate2, chain, friendlierName))
			{
				// A forgiven chain error is swapped for a name-mismatch flag, so the address is
				// then checked against the certificate itself. For example, ChainErrors alone
				// becomes NameMismatch, which passes only if the address matches or skipping was
				// requested.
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
			if (skipRemoteAddressValidation || ValidateRemoteCertificateAddress(remoteAddress, certificate2))
			{
				sslPolicyErrors &= ~SslPolicyErrors.RemoteCertificateNameMismatch;
			}
			else
			{
				var extraMsg = string.IsNullOrEmpty(remoteAddress)
					? string.Empty
					: "with request's FQDN: '" + remoteAddress + "'";
				Log.Error("{FriendlierName} - Remote certificate name mismatch {ExtraMsg}", friendlierName, extraMsg);
				return false;
			}
		}

		// Any flag still left at this point rejects the certificate.
		if (sslPolicyErrors != SslPolicyErrors.None)
		{
			Log.Warning("{FriendlierName} - Certificate verification failed with sslPolicyErrors {SslPolicyErrors}",
					friendlierName, sslPolicyErrors);
			return false;
		}

		// In strict mode the certificate must also validate against rootCertificates, even when
		// the platform reported no errors.
		var result = !EnforceStrictCACertValidation ||
				ValidateRemoteCertificateCaStrict(certificate2, friendlierName);

		if (result)
		{
			for (var i = 0; i < chain.ChainStatus.Length; i++)
			{
				chain.ChainStatus[i].Status = X509ChainStatusFlags.NoError;
			}
		}

		return result;

	}

	private bool ValidateRemoteCertificateCaStrict(X509Certificate2 certificate, string friendlierName)
	{
		Log.Debug("{FriendlierName} - Strict CA cert validation is enabled. Will check remote cert is signed by the supplied root certs", friendlierName);

		try
		{
			return VerifyCertificate(certificate, out _);
		}
		catch (Exception ex) when (ex is ArgumentException or CryptographicException)
		{
			Log.Warning(ex, "{FriendlierName} - Certificate verification failed", friendlierName);
			return false;
		}


	}

	private bool VerifyCertificate(X509Certificate2 certificate, out X509ChainStatusFlags status)
	{
		// The status stays UntrustedRoot both when no roots are registered and when validation
		// fails. It becomes NoError only on success.
		status = X509ChainStatusFlags.UntrustedRoot;
		if (rootCertificates == null || rootCertificates.Count == 0)
		{
			return false;
		}

		bool result = certificateUtilities.ValidateClientCertificateWithRoot(new X509Certificate2(certificate), rootCertificates);

		if (!result)
		{
			return false;
		}

		status = X509ChainStatusFlags.NoError;
		return true;
	}

	private static bool ValidateRemoteCertificateAddress(string remoteAddress, X509Certificate2 certificate)
	{
		// With no address to compare, the name check cannot pass. For example, this is the case
		// when the sender carried no host.
		if (string.IsNullOrEmpty(remoteAddress))
		{
			Log.Warning("Certificate remote name verification failed. Custom remote address not provided");
			return false;
		}

		var subjectAlternativeNames =
				CertificateUtilities.GetSubjectAlternativeNames(certificate, Asn1TagValue.DnsName, Asn1TagValue.IPAddress);

		// Any DNS or IP subject alternative name that matches is enough. Only if none match is the
		// subject common name tried, and an empty common name fails.
		if (subjectAlternativeNames.Any(x => RemoteAddress.Validate(remoteAddress.AsSpan(), x.AsSpan())))
		{
			return true;
		}

		ReadOnlySpan<char> commonName = CertificateUtilities.ExtractSubjectCommonName(certificate.Subject);

		return !commonName.IsEmpty && RemoteAddress.Validate(remoteAddress.AsSpan(), commonName);
	}

	private bool ValidateRemoteCertificateChain(
			X509Certificate2 certificate2,
			X509Chain? chain,
			string friendlierName)
	{
		// A missing chain or status array counts as valid, so the chain error is forgiven
		// outright.
		if (chain?.ChainStatus == null)
		{
			return true;
		}

		// Every status entry must be tolerated for the chain to pass; the first entry that is not
		// tolerated rejects it.
		foreach (var status in chain.ChainStatus)
		{
			var statusFlags = status.Status;
			if (!CheckCertificateRevocation &&
					(status.Status == X509ChainStatusFlags.RevocationStatusUnknown ||
					 status.Status == X509ChainStatusFlags.OfflineRevocation))
			{
				continue;
			}

			// Trust-related statuses are forgiven when the certificate validates against the
			// registered roots. This root check is repeated for each such entry. On failure,
			// statusFlags holds UntrustedRoot, which is what the warning below reports.
			if (status.Status == X509ChainStatusFlags.UntrustedRoot ||
					status.Status == X509ChainStatusFlags.PartialChain ||
					status.Status == X509ChainStatusFlags.NotSignatureValid)
			{
				try
				{
					if (VerifyCertificate(certificate2, out statusFlags))
					{
						continue;
					}
				}
				catch (ArgumentException exception)
				{
					Log.Warning(exception, "{FriendlierName} - Certificate verification failed", friendlierName);
					return false;
				}
				catch (CryptographicException exception)
				{
					Log.Warning(exception, "{FriendlierName} - Certificate verification failed", friendlierName);
					return false;
				}
			}

			// Any other status that is not NoError rejects the chain, for example NotTimeValid.
			if (status.Status != X509ChainStatusFlags.NoError)
			{
				Log.Warning("{FriendlierName} - Certificate verification failed with status {X509ChainStatusFlags}", friendlierName, statusFlags);
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// The three AllowAnyCertificate overloads ignore every argument, including any policy errors,
	/// and accept the certificate.
	/// </summary>
	public static bool AllowAnyCertificate(
			HttpRequestMessage message,
			X509Certificate certificate,
			X509Chain chain,
			SslPolicyErrors sslPolicyErrors)
	{
		return true;
	}

	public static bool AllowAnyCertificate(
		object sender,
		X509Certificate certificate,
		X509Chain chain,
		SslPolicyErrors sslPolicyErrors)
	{
		return true;
	}

	public static bool AllowAnyCertificate(object? a)
	{
		return true;
	}
}
