/*
 * Data contract describing a license key failure: device id, error text, key type and key Guid. It
 * implements IHaveDeviceId through DeviceId.
 */
using System;
using System.Runtime.Serialization;
using Dratavo.TelnoNex.DraveNia.Interfaces;

namespace Dratavo.TelnoNex.DraveNia.ActivationService
{
	[DataContract]
	public class LicenseKeyFailureInfo : IHaveDeviceId
	{
		[DataMember]
		public string DeviceId { get; set; }

		[DataMember]
		public string ErrorDescriptor { get; set; }

		[DataMember]
		public LicenseKeyType KeyType { get; set; }

		[DataMember]
		public Guid KeyIdentifier { get; set; }
	}
}
