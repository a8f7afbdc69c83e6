/*
 * Device platform enum with explicit values 0 to 12; Invalid is 0, so an unset DeviceFamily reads
 * as Invalid.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia
{
	public enum DeviceFamily
	{
		Invalid				= 0,
		All					= 1,
		WindowsCE			= 2,
		iOS					= 3,
		Android				= 4,
		WindowsDesktop		= 5,
		[EnumMember]
		AndroidSamsung		= 6,
		Scanner             = 7,
		WindowsPhone		= 8,
		Blackberry			= 9,
		Printer				= 10,
		WindowsRuntime		= 11,
		Linux			    = 12,
	}
}
