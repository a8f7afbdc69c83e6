/*
 * Describes one database connection entry of the system configuration for JSON exchange, with
 * matching Newtonsoft and System.Text.Json key names on each property.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class ConfigDatabaseView
	{
		[JsonProperty("purpose")]
		[JsonPropertyName("purpose")]
		public ConfigDatabasePurposes Purpose { get; set; }
		
		/// <summary>
		/// This is a plain flag. The view holds credentials and this flag side by side and applies
		/// no rule between them.
		/// </summary>
		[JsonProperty("useWindowsIntegratedSecurity")]
		[JsonPropertyName("useWindowsIntegratedSecurity")]
		public bool UseWindowsIntegratedSecurity { get; set; }

		[JsonProperty("serverHost")]
		[JsonPropertyName("serverHost")]
		public string ServerHost { get; set; }

		[JsonProperty("userId")]
		[JsonPropertyName("userId")]
		public string UserId { get; set; }

		[JsonProperty("userPassword")]
		[JsonPropertyName("userPassword")]
		public string UserPassword { get; set; }

		[JsonProperty("dbName")]
		[JsonPropertyName("dbName")]
		public string DbName { get; set; }
	}
}
