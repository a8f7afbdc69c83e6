/*
 * Data contract for a full license record: identifiers, device license counts per platform,
 * service and delivery dates, trial and subscription flags, product details, optional keys and a
 * Signature string. DataContractSerializer orders members on the wire by its own rules. Members
 * without Order come first, in alphabetical order. Order 1 members follow, then Order 2.
 */
using System;
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.ActivationService
{
	[DataContract]
	public class License
	{
		[DataMember]
		public int ActivationId { get; set; }

		[DataMember]
		public string RegistrationCode { get; set; }

		[DataMember]
		public Guid InstallationId { get; set; }

		[DataMember]
		public int UniqueId { get; set; }

		[DataMember]
		public int DeviceLicenses { get; set; }

		[DataMember]
		public int PremiumDeviceLicenses { get; set; }

		[DataMember]
		public int DesktopDeviceLicenses { get; set; }

		[DataMember]
		public int IosDeviceLicenses { get; set; }

		[DataMember]
		public int ChromeDeviceLicenses { get; set; }

		[DataMember]
		public int AndroidDeviceLicenses { get; set; }

		[DataMember]
		public int BlackBerryDeviceLicenses { get; set; }

		[DataMember]
		public int PrinterDeviceLicenses { get; set; }

		[DataMember]
		public int ScannerDeviceLicenses { get; set; }

		[DataMember]
		public int HubScannerDeviceLicenses { get; set; }

		[DataMember]
		public int WindowsPhoneDeviceLicenses { get; set; }

		[DataMember]
		public int ServerLicenses { get; set; }

		/// <summary>
		/// With Order 2 this is the last serialized member, after the two Order 1 members.
		/// </summary>
		[DataMember(Order = 2)]
		public int LinuxDeviceLicenses { get; set; }

		[DataMember]
		public DateTime ServiceExpDate { get; set; }

		[DataMember]
		public DateTime DeliveryDate { get; set; }

		[DataMember]
		public bool IsTrial { get; set; }

		[DataMember]
		public bool IsSubscription { get; set; }

		[DataMember]
		public int SupportType { get; set; }

		[DataMember]
		public int ProductId { get; set; }

		[DataMember]
		public int MaxProductVersion { get; set; }

		[DataMember]
		public int LanguageCode { get; set; }

		/// <summary>
		/// Omitted from the output when null, so a missing element means there is no decommission
		/// date.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public DateTime? DecommissionDate { get; set; }

		[DataMember]
		public LicenseKey SamsungElmLicenseKey { get; set; }

		[DataMember]
		public LicenseKey SamsungElmKnoxLicenseKey { get; set; }

		[DataMember]
		public LicenseKey WebRootWebFilterLicenseKey { get; set; }

		[DataMember]
		public LicenseKey WebRootAntivirusLicenseKey { get; set; }

		[DataMember]
		public string Signature { get; set; }

		/// <summary>
		/// Order 1 but without EmitDefaultValue = false, so a null value is still written, unlike
		/// in LicenseData.
		/// </summary>
		[DataMember(Order = 1)]
		public int? UserLicenses { get; set; }

		[DataMember(Order = 1)]
		public int? MaxDevicesPerUserLicense { get; set; }

		/// <summary>
		/// This member and the three after it are omitted when null, unlike the same members in
		/// LicenseData.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public LicenseKey SamsungKpeLicenseKey { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public LicenseKey SamsungBckLicenseKey { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string SFAssetReferenceId { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string RtlsTenantId { get; set; }
	}
}
