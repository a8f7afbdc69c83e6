/*
 * Contract for resources with a settable identifier and a read-only metadata object, annotated as
 * "id" and "meta".
 */
namespace Dratavo.Scim.Models
{
	using Newtonsoft.Json;

	using Dratavo.Scim.Models.Schema;

	public interface IResource
	{
		[JsonProperty(PropertyName = "id")]
		string Identifier { get; set; }

		[JsonProperty(PropertyName = "meta")]
		Metadata Metadata { get; }
	}
}
