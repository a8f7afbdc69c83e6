/*
 * Lists the general info of discovered devices; with no initializer, the list stays null until it
 * is set.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.Simulators.Common.Telrivia
{
	public class SatoDiscoverDevicesResponse
	{
		public List<GeneralInfo> GeneralInfo { get; set; }
	}
}
