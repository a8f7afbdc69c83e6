/*
 * Data contract with the same next-check time and updated-license flag as Check4UpdateData, plus a
 * Signature string.
 */
using System;
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.ActivationService
{
	[DataContract]
	public class Check4UpdateInfo
	{
		[DataMember]
		public DateTime NextCheck4UpdateTime { get; set; }

		[DataMember]
		public bool HasUpdatedLicense { get; set; }

		[DataMember]
		public string Signature { get; set; }
	}
}
