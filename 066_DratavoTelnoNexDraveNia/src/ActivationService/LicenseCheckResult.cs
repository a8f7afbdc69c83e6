/*
 * Data contract for a license check reply: state, trial and subscription flags, service expiry
 * date, and the installation id as a string.
 */
using System;
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.ActivationService
{
	[DataContract]
	public class LicenseCheckResult
	{
		[DataMember]
		public LicenseState LicenseState { get; set; }

		[DataMember]
		public bool IsTrial { get; set; }

		[DataMember]
		public bool IsSubscription { get; set; }

		[DataMember]
		public DateTime ServiceExpiryDate { get; set; }

		[DataMember]
		public string InstallationId { get; set; }
	}
}
