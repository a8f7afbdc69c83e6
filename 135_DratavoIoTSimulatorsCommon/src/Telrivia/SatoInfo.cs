/*
 * Aggregates all info about one simulated device. The constructor creates every section, so nested
 * paths such as GeneralInfo.Serial can be set at once.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.Telrivia
{
	public class SatoInfo
	{
		/// <summary>
		/// Deserialization also runs this constructor first, so sections missing from the JSON keep
		/// their defaults.
		/// </summary>
		public SatoInfo()
		{
			this.GeneralInfo = new GeneralInfo();
			this.Status = new Status();
			this.Counters = new Counters();
			this.DeviceOptions = new DeviceOptions();
			this.Network = new Network();
			this.SatoSystem = new SatoSystem();
		}
		[JsonPropertyName("generalInfo")]
		public GeneralInfo GeneralInfo { get; set; }

		[JsonPropertyName("status")]
		public Status Status { get; set; }
		[JsonPropertyName("counters")]
		public Counters Counters { get; set; }
		[JsonPropertyName("deviceOptions")]
		public DeviceOptions DeviceOptions { get; set; }
		[JsonPropertyName("network")]
		public Network Network { get; set; }
		/// <summary>
		/// The C# name differs from its JSON key, system.
		/// </summary>
		[JsonPropertyName("system")]
		public SatoSystem SatoSystem { get; set; }
	}
}
