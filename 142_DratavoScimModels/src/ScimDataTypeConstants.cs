/*
 * Holds the SCIM attribute data type names, with values identical to
 * Constants.ScimDataTypeConstants, and since both are plain strings either can fill
 * AttributeCharacterstic.Type.
 */
namespace Dratavo.Scim.Models
{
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
