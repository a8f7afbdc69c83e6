/*
 * Uniqueness scope, where None is zero and therefore the default.
 */
namespace Dratavo.Scim.Models.Enums
{
	public enum ScimResourceUniquenessScope
	{
		None,

		Server,

		Global
	}
}
