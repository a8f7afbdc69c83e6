/*
 * Wraps a directory listing under the key success, the same envelope SatoSettings uses.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.Telrivia
{
	public class SatoDirectory
	{
		[JsonPropertyName("success")]
		public DirectoryDetails DirectoryDetails { get; set; } = new DirectoryDetails();
	}
}
