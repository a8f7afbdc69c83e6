/*
 * Data contract holding the next update-check time and an updated-license flag.
 */
using System;
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.ActivationService
{
	[DataContract]
	public class Check4UpdateData
	{
		[DataMember]
		public DateTime NextCheck4UpdateTime { get; set; }

		[DataMember]
		public bool HasUpdatedLicense { get; set; }
	}
}
