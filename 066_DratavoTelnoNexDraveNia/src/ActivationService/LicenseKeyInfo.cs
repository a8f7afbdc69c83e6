/*
 * Data contract pairing a LicenseKey object with the LicenseKeyType it belongs to.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.ActivationService
{
	[DataContract]
	public class LicenseKeyInfo
	{
		[DataMember]
		public LicenseKey LicenseKey { get; set; }

		[DataMember]
		public LicenseKeyType KeyType { get; set; }
	}
}
