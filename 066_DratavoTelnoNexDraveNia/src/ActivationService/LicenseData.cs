/*
 * Data contract with the same fields as License except Signature, plus ClearReportsLicense.
 * Members without Order are serialized first, in alphabetical order. Next come
 * MaxDevicesPerUserLicense and UserLicenses (Order 1), then ClearReportsLicense (Order 2), and
 * LinuxDeviceLicenses (Order 3) comes last.
 */
using System;
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.ActivationService
{
	[DataContract]
	public class LicenseData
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
		/// Order 3 places this after ClearReportsLicense, whereas in License the same member has
		/// Order 2.
		/// </summary>
		[DataMember(Order = 3)]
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
		/// Omitted when null, as in License.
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

		/// <summary>
		/// Here both Order 1 counts are omitted when null, while License writes them even when
		/// null.
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 1)]
		public int? MaxDevicesPerUserLicense { get; set; }

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public int? UserLicenses { get; set; }

		/// <summary>
		/// Omitted when null, so readers must treat a missing element as no value.
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 2)]
		public string ClearReportsLicense { get; set; }

		/// <summary>
		/// Written even when null, unlike the matching members in License, which are omitted when
		/// null.
		/// </summary>
		[DataMember]
		public LicenseKey SamsungKpeLicenseKey { get; set; }

		[DataMember]
		public LicenseKey SamsungBckLicenseKey { get; set; }

		[DataMember]
		public string SFAssetReferenceId { get; set; }

		[DataMember]
		public string RtlsTenantId { get; set; }
	}
}
