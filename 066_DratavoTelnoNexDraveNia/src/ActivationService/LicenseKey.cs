/*
 * Data contract pairing a key string with a Guid identifier.
 */
using System;
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.ActivationService
{
	[DataContract]
	public class LicenseKey
	{
		[DataMember]
		public string Key { get; set; }

		[DataMember]
		public Guid Identifier { get; set; }
	}
}
