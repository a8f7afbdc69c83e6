namespace Dratavo.Scim.Models.Attributes
{
	using System.Collections.Generic;

	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;
	using Dratavo.Scim.Models.Enums;

	/// <summary>
	/// SCIM Attribute Characteristic. 
	/// </summary>
	public sealed class AttributeCharacterstic
	{
		/// <summary>
		/// Gets or sets attribute name
		/// </summary>
		[JsonProperty(PropertyName = "name")]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets true if and only if the attribute is required.
		/// </summary>
		[JsonProperty(PropertyName = "required")]
		public bool Required { get; set; }

		/// <summary>
		/// Gets or sets attribute type.
		/// </summary>
		[JsonProperty(PropertyName = "type")]
		public string Type { get; set; }

		/// <summary>
		/// Gets or sets attribute description.
		/// </summary>
		[JsonProperty(PropertyName = "description")]
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets true if and only if the attribute's cardinality is multi-valued
		/// </summary>
		[JsonProperty(PropertyName = "multiValued")]
		public bool MultiValued { get; set; }

		/// <summary>
		/// Gets or sets when the attribute is returned.
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		[JsonProperty(PropertyName = "returned")]
		public Returned Returned { get; set; }

		/// <summary>
		/// Gets or sets attribute uniqueness.
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		[JsonProperty(PropertyName = "uniqueness")]
		public ScimResourceUniquenessScope Uniqueness { get; set; }

		/// <summary>
		/// Gets or sets sub-attributes used for attributes of type "Complex"
		/// </summary>
		[JsonProperty(PropertyName = "subAttributes", NullValueHandling = NullValueHandling.Ignore)]
		public IList<AttributeCharacterstic> SubAttributeCharacterstics { get; set; }

		/// <summary>
		/// Gets or sets attribute mutability.
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		[JsonProperty(PropertyName = "mutability")]
		public ScimResourceMutability Mutability { get; set; } = ScimResourceMutability.ReadWrite;
	}
}
