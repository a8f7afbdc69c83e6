/*
 * Groups firmware details, holding only the print module block, which is created up front so a new
 * instance always has one.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.Telrivia
{
	public class Firmware
	{
		[JsonPropertyName("printmodule")]
		public PrintModule Printmodule { get; set; } = new PrintModule();
	}
}
