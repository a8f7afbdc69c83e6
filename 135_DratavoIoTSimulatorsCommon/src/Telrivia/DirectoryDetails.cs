/*
 * Wraps the list of File entries of a directory listing under the key files.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.Telrivia
{
	public class DirectoryDetails
	{
		/// <summary>
		/// Starts empty, so an empty listing serializes as an empty array, not null.
		/// </summary>
		[JsonPropertyName("files")]
		public List<File> Files { get; set; } = new List<File>();
	}
}
