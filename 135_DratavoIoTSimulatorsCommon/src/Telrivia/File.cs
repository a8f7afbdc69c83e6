/*
 * Describes one listing entry: its path, type text and size. Path and Type stay null when the JSON
 * omits them, and Size then reads 0.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.Telrivia
{
	public class File
	{
		[JsonPropertyName("path")]
		public string? Path { get; set; }
		[JsonPropertyName("type")]
		public string? Type { get; set; }
		[JsonPropertyName("size")]
		public int Size { get; set; }
	}
}
