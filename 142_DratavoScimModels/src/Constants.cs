/*
 * Groups string constants for endpoint paths, resource type names, schema type names and attribute
 * data types into nested static classes, so callers write names such as
 * Constants.ResourceType.User.
 */
namespace Dratavo.Scim.Models
{
	public static class Constants
	{
		/// <summary>
		/// Each path carries its leading slash.
		/// </summary>
		public static class EndpointConstants
		{
			public const string Users = "/Users";

			public const string Groups = "/Groups";

			public const string Roles = "/Roles";
		}

		/// <summary>
		/// Shares the User, Group, Role, ResourceType and ServiceProviderConfig values with
		/// SchemaTypes, while only this class has Schema and only SchemaTypes has Error and
		/// ListResponse.
		/// </summary>
		public static class ResourceType
		{
			public const string User = "User";

			public const string Group = "Group";

			public const string Role = "Role";

			public const string SchemaDefinition = "Schema";

			public const string ResourceTypeDefinition = "ResourceType";

			public const string ServiceProviderConfiguration = "ServiceProviderConfig";
		}

		public static class SchemaTypes
		{
			public const string User = "User";

			public const string Group = "Group";

			public const string Role = "Role";

			public const string ResourceType = "ResourceType";

			public const string ServiceProviderConfiguration = "ServiceProviderConfig";

			public const string Error = "Error";

			public const string ListResponse = "ListResponse";
		}

		/// <summary>
		/// Holds the same eight values as the top-level ScimDataTypeConstants class.
		/// </summary>
		public static class ScimDataTypeConstants
		{
			public const string String = "string";

			public const string Boolean = "boolean";

			public const string Decimal = "decimal";

			public const string Integer = "integer";

			public const string DateTime = "dateTime";

			public const string Reference = "reference";

			public const string Binary = "binary";

			public const string Complex = "complex";
		}
	}
}
