/*
 * Carries an error code and title; a new instance reports code 0 with the title No error.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.Telrivia
{
	public class Errors
	{
		[JsonPropertyName("errorCode")]
		public int ErrorCode { get; set; }
		[JsonPropertyName("errorTitle")]
		public string ErrorTitle { get; set; } = "No error";
	}
}
