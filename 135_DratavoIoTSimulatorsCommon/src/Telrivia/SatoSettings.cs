/*
 * Wraps the settings details under the key success, the same envelope SatoDirectory uses.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.Telrivia
{
	public class SatoSettings
	{
		[JsonPropertyName("success")]
		public SettingsDetails SettingsDetails { get; set; } = new SettingsDetails();
	}
}
