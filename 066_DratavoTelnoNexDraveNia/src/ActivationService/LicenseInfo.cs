/*
 * Data contract carrying only a registration code, the input of CheckLicense.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.ActivationService
{
	[DataContract]
	public class LicenseInfo
	{
		[DataMember]
		public string RegistrationCode { get; set; }
	}
}
