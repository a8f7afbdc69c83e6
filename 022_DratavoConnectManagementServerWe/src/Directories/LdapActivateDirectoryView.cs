/*
 * Carries a single integer id, named "id" under both Newtonsoft.Json and System.Text.Json.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Directories
{
	public class LdapActivateDirectoryView
	{
		#region Public Properties

		[JsonProperty("id")]
		[System.Text.Json.Serialization.JsonPropertyName("id")]
		public int Id { get; set; }
		#endregion
	}
}
