/*
 * Holds the JSON member names used to read and write SCIM payloads as compile-time string
 * constants, so they can be used in attribute arguments and switch cases. The names near the end
 * (name, type, description, required, multiValued, returned, uniqueness, subAttributes,
 * mutability) are the same strings AttributeCharacterstic writes as literals in its JsonProperty
 * attributes. Changing a value here does not change that class.
 */
namespace Dratavo.Scim.Models.Attributes
{
	public static class AttributeNames
	{
		public const string Schemas = "schemas";

		public const string Schema = "schema";

		public const string SchemaExtensions = "schemaExtensions";

		public const string Attributes = "attributes";

		public const string SubAttributes = "subAttributes";

		/// <summary>
		/// Unlike every other name here, this one begins with an uppercase letter, and that casing
		/// must be kept when list results are written.
		/// </summary>
		public const string Resources = "Resources";

		/// <summary>
		/// IResource maps Identifier to this same string, and maps its meta property to the value
		/// of Metadata below.
		/// </summary>
		public const string Identifier = "id";

		public const string ExternalIdentifier = "externalId";

		public const string Metadata = "meta";

		public const string ResourceType = "resourceType";

		public const string Location = "location";

		public const string CreatedOn = "created";

		public const string LastModifiedOn = "lastModified";

		public const string UserName = "userName";

		/// <summary>
		/// One name serves both the user's name object and the name of an attribute characteristic,
		/// and the surrounding object decides which is meant.
		/// </summary>
		public const string Name = "name";

		public const string Formatted = "formatted";

		public const string FamilyName = "familyName";

		public const string GivenName = "givenName";

		public const string Detail = "detail";

		public const string ScimType = "scimType";

		public const string Status = "status";

		/// <summary>
		/// The constant's name is singular, but its value is the plural member name for the
		/// multi-valued list.
		/// </summary>
		public const string Email = "emails";

		public const string Active = "active";

		public const string Roles = "roles";

		public const string DisplayName = "displayName";

		public const string Groups = "groups";

		public const string Members = "members";

		public const string NickName = "nickName";

		public const string ProfileUrl = "profileUrl";

		public const string Title = "title";

		public const string UserType = "userType";

		public const string PreferredLanguage = "preferredLanguage";

		public const string Locale = "locale";

		public const string Timezone = "timezone";

		public const string PhoneNumbers = "phoneNumbers";

		public const string Ims = "ims";

		public const string Photos = "photos";

		public const string Addresses = "addresses";

		public const string StreetAddress = "streetAddress";

		public const string Locality = "locality";

		public const string Region = "region";

		public const string PostalCode = "postalCode";

		public const string Country = "country";

		public const string GroupType = "groupType";

		public const string EmployeeNumber = "employeeNumber";

		public const string CostCenter = "costCenter";

		public const string Organization = "organization";

		public const string Division = "division";

		public const string Department = "department";

		public const string Manager = "manager";

		public const string Primary = "primary";

		public const string Display = "display";

		public const string Value = "value";

		/// <summary>
		/// The dollar sign is part of the member name, so code that builds property names or paths
		/// from this value must keep it.
		/// </summary>
		public const string Reference = "$ref";

		public const string Supported = "supported";

		public const string MaxOperations = "maxOperations";

		public const string MaxPayloadSize = "maxPayloadSize";

		public const string MaxResults = "maxResults";

		public const string ChangePassword = "changePassword";

		public const string Endpoint = "endpoint";

		public const string Description = "description";

		public const string Type = "type";

		public const string Bulk = "bulk";

		public const string Documentation = "documentation";

		public const string Patch = "patch";

		public const string Sort = "sort";

		public const string Filter = "filter";

		public const string TotalResults = "totalResults";

		public const string ItemsPerPage = "itemsPerPage";

		public const string StartIndex = "startIndex";

		/// <summary>
		/// From here to the end, the names describe attribute characteristics rather than resource
		/// data.
		/// </summary>
		public const string Required = "required";

		public const string MultiValued = "multiValued";

		public const string Returned = "returned";

		public const string Mutability = "mutability";

		public const string Uniqueness = "uniqueness";
	}
}
