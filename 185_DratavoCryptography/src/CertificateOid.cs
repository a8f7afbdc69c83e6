/*
 * Holds shared Oid instances, each built once from a dotted identifier string when the class is
 * first used, so every caller reading a field gets the same object. The values come from the
 * 1.3.6.1.4.1.311 arc and the 1.3.6.1.5.5.7.3 extended key usage arc, plus one from
 * 1.3.6.1.5.5.8.2. The type is marked obsolete in favour of Dratavo.Certificates, so any reference
 * to it raises an obsolete warning.
 */
using System.Security.Cryptography;

// ReSharper disable once CheckNamespace
namespace Dratavo.Cryptography
{
	/// <summary>
	/// Provides common oid instances.
	/// </summary>
	[Obsolete("Please use Dratavo.Certificates instead")]
	public static class CertificateOid
	{
		public static readonly Oid AnyApplicationPolicy = new("1.3.6.1.4.1.311.10.12.1");
		public static readonly Oid AutoEnrollCtlUsage = new("1.3.6.1.4.1.311.20.1");
		public static readonly Oid Drm = new("1.3.6.1.4.1.311.10.5.1");
		public static readonly Oid DsEmailReplication = new("1.3.6.1.4.1.311.21.19");
		public static readonly Oid EfsRecovery = new("1.3.6.1.4.1.311.10.3.4.1");
		public static readonly Oid EmbeddedNtCrypto = new("1.3.6.1.4.1.311.10.3.8");
		public static readonly Oid EnrollmentAgent = new("1.3.6.1.4.1.311.20.2.1");
		/// <summary>
		/// The only entry from the 1.3.6.1.5.5.8.2 arc; every other field sits under
		/// 1.3.6.1.4.1.311 or 1.3.6.1.5.5.7.3.
		/// </summary>
		public static readonly Oid IpsecKpIkeIntermediate = new("1.3.6.1.5.5.8.2.2");
		public static readonly Oid CaExchange = new("1.3.6.1.4.1.311.21.5");
		public static readonly Oid CtlUsageSigning = new("1.3.6.1.4.1.311.10.3.1");
		public static readonly Oid DocumentSigning = new("1.3.6.1.4.1.311.10.3.12");
		public static readonly Oid Efs = new("1.3.6.1.4.1.311.10.3.4");
		public static readonly Oid KeyRecovery = new("1.3.6.1.4.1.311.10.3.11");
		public static readonly Oid KeyRecoveryAgent = new("1.3.6.1.4.1.311.21.6");
		public static readonly Oid LifetimeSigning = new("1.3.6.1.4.1.311.10.3.13");
		public static readonly Oid QualifiedSubordination = new("1.3.6.1.4.1.311.10.3.10");
		public static readonly Oid SmartcardLogon = new("1.3.6.1.4.1.311.20.2.2");
		public static readonly Oid TimestampSigning = new("1.3.6.1.4.1.311.10.3.2");
		public static readonly Oid LicenseServer = new("1.3.6.1.4.1.311.10.6.2");
		public static readonly Oid Licenses = new("1.3.6.1.4.1.311.10.6.1");
		public static readonly Oid Nt5Crypto = new("1.3.6.1.4.1.311.10.3.7");
		/// <summary>
		/// Carries the same dotted value as Nt5Crypto above, so the two fields compare equal by
		/// Value and cannot be told apart that way.
		/// </summary>
		public static readonly Oid OemWhqlCrypto = new("1.3.6.1.4.1.311.10.3.7");
		public static readonly Oid ClientAuth = new("1.3.6.1.5.5.7.3.2");
		public static readonly Oid CodeSigning = new("1.3.6.1.5.5.7.3.3");
		public static readonly Oid EmailProtection = new("1.3.6.1.5.5.7.3.4");
		public static readonly Oid IpsecEndSystem = new("1.3.6.1.5.5.7.3.5");
		public static readonly Oid IpsecTunnel = new("1.3.6.1.5.5.7.3.6");
		public static readonly Oid IpsecUser = new("1.3.6.1.5.5.7.3.7");
		public static readonly Oid OcspSigning = new("1.3.6.1.5.5.7.3.9");
		public static readonly Oid ServerAuth = new("1.3.6.1.5.5.7.3.1");
		/// <summary>
		/// Not the same identifier as TimestampSigning: both name timestamp signing but sit under
		/// different arcs, so code matching one value will not match the other.
		/// </summary>
		public static readonly Oid PkixTimestampSigning = new("1.3.6.1.5.5.7.3.8");
		public static readonly Oid RootListSigner = new("1.3.6.1.4.1.311.10.3.9");
		public static readonly Oid WhqlCrypto = new("1.3.6.1.4.1.311.10.3.5");
	}
}
