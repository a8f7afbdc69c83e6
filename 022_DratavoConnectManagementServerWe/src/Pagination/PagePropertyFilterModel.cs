/*
 * Carries one filter as received in JSON: the property path as a single string, one value or
 * several values, and the comparison operation.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Pagination
{
	public class PagePropertyFilterModel : IPagePropertyFilterModel
	{
		[JsonProperty("propertyPath")]
		[JsonPropertyName("propertyPath")]
		public string Path { get; set; }

		[JsonProperty("propertyValue")]
		[JsonPropertyName("propertyValue")]
		public string Value { get; set; }

		[JsonProperty("propertyValues")]
		[JsonPropertyName("propertyValues")]
		public string[] Values { get; set; }

		[JsonProperty("operation")]
		[JsonPropertyName("operation")]
		public PageFilterOperation Operation { get; set; }
	}
}
