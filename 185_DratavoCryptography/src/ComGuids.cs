// ReSharper disable once CheckNamespace
namespace Dratavo.Cryptography
{
	/// <summary>
	/// Contains guids for com objects.
	/// NOTE: These guids come from the microsoft CryptoAPI documentation for COM Coclass objects.
	/// Microsoft documents these in Cryptographic API, please see: http://msdn.microsoft.com/en-us/library/aa388173.aspx.
	/// </summary>
	public class ComGuids
	{
		/// <summary>
		/// Each string is parsed once during type initialization, so a malformed value would make
		/// the first access to any field of the class fail, not just this one. A value can be
		/// passed to ComObjectFactory.CreateComObject, which resolves it through
		/// Type.GetTypeFromCLSID before activating it.
		/// </summary>
		public static readonly Guid X509CertificateRequestPkcs10Guid = new("884E2042-217D-11DA-B2A4-000E7BBB2B09");
		public static readonly Guid X509CertificateRequestCmcGuid = new("884E2045-217D-11DA-B2A4-000E7BBB2B09");
		public static readonly Guid SignerCertificateGuid = new("884E203D-217D-11DA-B2A4-000E7BBB2B09");
		public static readonly Guid X509EnrollmentGuid = new("884E2046-217D-11DA-B2A4-000E7BBB2B09");
		public static readonly Guid CspInformationsGuid = new("884E2008-217D-11DA-B2A4-000E7BBB2B09");
		public static readonly Guid X509PrivateKeyGuid = new("884E200C-217D-11DA-B2A4-000E7BBB2B09");
		/// <summary>
		/// This entry and CertAdminGuid share a different trailing part from most fields here, so
		/// when adding or editing a value, copy the whole string rather than only the first group.
		/// </summary>
		public static readonly Guid CertRequestGuid = new("98AFF3F0-5524-11D0-8812-00A0C903B83C");
		public static readonly Guid CertAdminGuid = new("37EABAF0-7FB6-11D0-8817-00A0C903B83C");
		/// <summary>
		/// AlternativeNameGuid and AlternativeNamesGuid differ by one digit in the first group. As
		/// with most entries here, a wrong digit still parses and silently selects another COM
		/// class.
		/// </summary>
		public static readonly Guid AlternativeNameGuid = new("884E2013-217D-11DA-B2A4-000E7BBB2B09");
		public static readonly Guid AlternativeNamesGuid = new("884E2014-217D-11DA-B2A4-000E7BBB2B09");
		public static readonly Guid X509ExtensionAlternativeNamesGuid = new("884E2015-217D-11DA-B2A4-000E7BBB2B09");
		public static readonly Guid X500DistinguishedNameGuid = new("884E2003-217D-11DA-B2A4-000E7BBB2B09");
		/// <summary>
		/// Shares no groups with any other value in the class.
		/// </summary>
		public static readonly Guid Enroll2Guid = new("127698E4-E730-4E5C-A2B1-21490A70C8A1");
		public static readonly Guid X509ExtensionTemplateNameGuid = new("884E2011-217D-11DA-B2A4-000E7BBB2B09");
		public static readonly Guid X509CertificateRequestPkcs7Guid = new("884E2044-217D-11DA-B2A4-000E7BBB2B09");
		public static readonly Guid X509CertificateRequestCertificateGuid = new("884E2043-217D-11DA-B2A4-000E7BBB2B09");
		public static readonly Guid X509ExtensionGuid = new("884E200D-217D-11DA-B2A4-000E7BBB2B09");
		public static readonly Guid ObjectIdGuid = new("884E2000-217D-11DA-B2A4-000E7BBB2B09");
		public static readonly Guid CryptAttributeGuid = new("884E202C-217D-11DA-B2A4-000E7BBB2B09");
		public static readonly Guid X509AttributesGuid = new("884E2023-217D-11DA-B2A4-000E7BBB2B09");
		public static readonly Guid X509AttributeGuid = new("884E2022-217D-11DA-B2A4-000E7BBB2B09");
		public static readonly Guid X509ExtensionKeyUsageGuid = new("884E200F-217D-11DA-B2A4-000E7BBB2B09");
	}
}
