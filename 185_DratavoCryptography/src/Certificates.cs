using System.Collections.ObjectModel;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

// ReSharper disable once CheckNamespace
namespace Dratavo.Cryptography
{
	/// <summary>
	/// X509 certificate helpers.
	/// </summary>
	public static class Certificates
	{
		/// <summary>
		/// Finds the certificate used for signing the content of the specified signedCms (cms/pkcs7) object.
		/// </summary>
		public static X509Certificate2? FindSigner(SignedCms signedCms, IEnumerable<X509Certificate2> expectedCertificates,
			X509Certificate2Collection validCertificates)
		{
			if (signedCms == null)
			{
				throw new ArgumentNullException(nameof(signedCms));
			}

			// Materialised once because the sequence is walked twice, first to build the trust
			// collection and again to match issuers.
			var expected = expectedCertificates.ToList();
			try
			{
				var trustedCertificates = new X509Certificate2Collection();
				foreach (X509Certificate2 certificate in expected)
				{
					trustedCertificates.Add(certificate);
				}

				// verifySignatureOnly is true, so only the signature is checked against the
				// expected certificates and no chain trust or usage checks run; a bad signature
				// throws CryptographicException and the method returns null.
				signedCms.CheckSignature(trustedCertificates, true);

				foreach (X509Certificate2 certificate in signedCms.SignerInfos.Cast<SignerInfo>().Select(signerInfo => signerInfo.Certificate).OfType<X509Certificate2>())
				{
					// A certificate whose chain cannot be built from validCertificates yields no
					// issuer and is skipped.
					X509Certificate2? certificateIssuer = GetIssuer(certificate, validCertificates);
					if (certificateIssuer == null)
					{
						continue;
					}

					foreach (X509Certificate2 signerCertificate in expected)
					{
						// A match needs both the subject and the serial number of the issuer to
						// equal an expected certificate, compared ordinally, so case or formatting
						// differences do not match.
						if (string.Compare(certificateIssuer.Subject, signerCertificate.Subject, StringComparison.Ordinal) != 0 ||
						    string.Compare(certificateIssuer.GetSerialNumberString(), signerCertificate.GetSerialNumberString(), StringComparison.Ordinal) != 0)
						{
							continue;
						}

						// The expected certificate returned is the issuer of an embedded
						// certificate, not the embedded certificate itself; the first match in
						// collection order wins.
						return signerCertificate;
					}
				}
			}
			catch (CryptographicException)
			{
				// NOTE: Ignore this
			}

			// Null covers a failed signature check, no embedded certificates, and no issuer
			// matching any expected certificate.
			return null;
		}

		/// <summary>
		/// Gets the X509 certificates of type 'X509Certificate2' in the file 'store location' with the given 'store name be report to 'subject name'.
		/// </summary>
		/// <param name="storeName">Name of the store.</param>
		/// <param name="storeLocation">The store location.</param>
		/// <param name="subjectName">Name of the subject.</param>
		/// <returns>List of X509 certificates.</returns>
		public static IEnumerable<X509Certificate2> GetByName(StoreName storeName, StoreLocation storeLocation, string subjectName)
		{
			var store = new X509Store(storeName, storeLocation);
			// The store is opened before the try, so a failed Open propagates without Close being
			// called.
			store.Open(OpenFlags.ReadOnly);
			X509Certificate2Collection certificateCollection;
			try
			{
				// validOnly is false, so expired and untrusted certificates are returned as well;
				// the subject match is a substring search.
				certificateCollection = store.Certificates.Find(X509FindType.FindBySubjectName, subjectName, false);
			}
			finally
			{
				store.Close();
			}

			// Copied into an array so callers get a plain enumerable that does not depend on the
			// closed store.
			var certificates = new X509Certificate2[certificateCollection.Count];
			for (int index = 0; index < certificates.Length; index++)
			{
				certificates[index] = certificateCollection[index];
			}

			return certificates;
		}

		/// <summary>
		/// Stores the certificate.
		/// </summary>
		/// <param name="storeName">Name of the store.</param>
		/// <param name="storeLocation">The store location.</param>
		/// <param name="certificate">The certificate.</param>
		public static void StoreCertificate(StoreName storeName, StoreLocation storeLocation, X509Certificate2 certificate)
		{
			var x509Store = new X509Store(storeName, storeLocation);
			// ReadWrite access may need elevated rights for LocalMachine stores; Open throws
			// before the try is entered.
			x509Store.Open(OpenFlags.ReadWrite);
			try
			{
				x509Store.Add(certificate);
			}
			finally
			{
				x509Store.Close();
			}
		}

		/// <summary>
		/// Gets the X509 certificates of type 'X509Certificate2' in the file 'store location' with the given 'store name be report to 'subject name'.
		/// </summary>
		/// <param name="storeName">Name of the store.</param>
		/// <param name="storeLocation">The store location.</param>
		/// <param name="findType">Type of the find.</param>
		/// <param name="findValue">'Issuer Name' of the certificate.</param>
		/// <returns>List of X509 certificates.</returns>
		public static IEnumerable<X509Certificate2> GetByType(StoreName storeName, StoreLocation storeLocation, X509FindType findType, object findValue)
		{
			var store = new X509Store(storeName, storeLocation);
			store.Open(OpenFlags.ReadOnly);
			X509Certificate2Collection certificateCollection;
			try
			{
				// findValue must have the type that findType expects, otherwise Find throws.
				certificateCollection = store.Certificates.Find(findType, findValue, false);
			}
			finally
			{
				store.Close();
			}

			var certificates = new X509Certificate2[certificateCollection.Count];
			for (var index = 0; index < certificates.Length; index++)
			{
				certificates[index] = certificateCollection[index];
			}

			return certificates;
		}

		/// <summary>
		/// Gets the issuer for the specified certificate.
		/// NOTE: the collection of valid certificates should also contain any roots for which trust is required since the
		/// cryptography framework requires that roots to be contained in the valid certificate store.
		/// </summary>
		/// <param name="certificate">The certificate.</param>
		/// <param name="validCertificates">The valid certificates.</param>
		/// <returns>The issuer if any.</returns>
		public static X509Certificate2? GetIssuer(X509Certificate2 certificate, X509Certificate2Collection validCertificates)
		{
			// Revocation is never checked, so a revoked issuer is still returned.
			var chain = new X509Chain
			{
				ChainPolicy =
				{
					RevocationMode = X509RevocationMode.NoCheck
				}
			};
			chain.ChainPolicy.ExtraStore.AddRange(validCertificates);

			// An invalid chain yields no issuer. A root that the system does not trust counts only
			// when it is one of validCertificates (see the note above).
			var built = chain.Build(certificate);
			if (chain.ChainElements.Count <= 1)
			{
				return null;
			}

			if (!built &&
			    !(chain.ChainStatus.All(status => status.Status == X509ChainStatusFlags.UntrustedRoot) &&
			      validCertificates.Find(X509FindType.FindByThumbprint, chain.ChainElements[chain.ChainElements.Count - 1].Certificate.Thumbprint, false).Count > 0))
			{
				return null;
			}

			// Element 0 is the certificate itself, so element 1 is its direct issuer.
			return chain.ChainElements[1].Certificate;
		}

		/// <summary>
		/// Gets the certificate authority chain for the specified certificate implying the last certificate is the root.
		/// </summary>
		/// <param name="certificate">The certificate to start from.</param>
		/// <param name="extraCertificates">Additional collection certificate of trusted authorities.</param>
		/// <returns>A collection of trusted certificate authority certificates.</returns>
		public static ReadOnlyCollection<X509ChainElement>? GetCertificateAuthorityTrustChain
			(X509Certificate2 certificate, X509Certificate2Collection extraCertificates)
		{
			try
			{
				// The chain uses machine context, so LocalMachine stores are used for building
				// rather than the current user's.
				var chain = new X509Chain(true)
				{
					ChainPolicy =
					{
						RevocationMode = X509RevocationMode.NoCheck
					}
				};
				chain.ChainPolicy.ExtraStore.AddRange(extraCertificates);

				chain.Build(certificate);
				var readOnlyCollection = new List<X509ChainElement>();
				// NOTE: this means there is only the certificate itself in the chain, so just return an empty list
				if (chain.ChainElements.Count <= 1)
				{
					// An empty list means no issuer was found, which differs from null, returned
					// only when a CryptographicException is thrown.
					return readOnlyCollection.AsReadOnly();
				}

				// Starts at 1 to leave out the leaf; when the chain completes, the last element is
				// the root.
				for (var index = 1; index < chain.ChainElements.Count; ++index)
				{
					readOnlyCollection.Add(chain.ChainElements[index]);
				}

				return readOnlyCollection.AsReadOnly();
			}
			catch (CryptographicException)
			{
				// NOTE: Ignore this
			}

			return null;
		}

		/// <summary>
		/// Validates the remote certificate.
		/// </summary>
		/// <param name="chain">The x509 chain of the server certificate.</param>
		/// <param name="sslPolicyErrors">The ssl policy errors.</param>
		/// <returns>true if the client should continue the operation.</returns>
		public static bool ValidateRemoteCertificate(X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			if (chain == null)
			{
				throw new ArgumentNullException(nameof(chain));
			}

			// NOTE: Server successful validation...
			if (sslPolicyErrors == SslPolicyErrors.None)
			{
				return true;
			}

			// The report is built but never returned or logged, so only the boolean result reaches
			// the caller.
			var builder = new StringBuilder();
			builder.AppendLine("Validation of the server certificate has failed.")
				.AppendLine("Chain elements:")
				.AppendLine();

			foreach (X509ChainElement element in chain.ChainElements)
			{
				builder.Append("Subject: ")
					.AppendLine(element.Certificate.Subject)
					.Append("Serial Number: ")
					.AppendLine(element.Certificate.SerialNumber)
					.Append("Not Before: ")
					.AppendLine(element.Certificate.NotBefore.ToShortDateString())
					.Append("Not After: ")
					.AppendLine(element.Certificate.NotAfter.ToShortDateString())
					.Append("Issuer: ")
					.AppendLine(element.Certificate.Issuer);
				X509ChainStatus[] chainStatusArray = element.ChainElementStatus;
				if (chainStatusArray.Length != 0)
				{
					builder.AppendLine("Status:");
				}

				for (var index = 0; index < chainStatusArray.Length; ++index)
				{
					// Example line: "[0] A certificate chain could not be built ...
					// (PartialChain)".
					builder.AppendFormat("[{0}] {1} ({2})", index, chainStatusArray[index].StatusInformation, chainStatusArray[index].Status).AppendLine();
				}

				builder.AppendLine();
			}

			// NOTE: Requested policies were not successfully asserted
			return false;
		}
	}
}
