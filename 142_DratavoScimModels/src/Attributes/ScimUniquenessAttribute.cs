/*
 * Attaches a uniqueness scope to a target, and a call without an argument gives None.
 */
namespace Dratavo.Scim.Models.Attributes
{
	using System;

	using Dratavo.Scim.Models.Enums;

	/// <summary>
	/// No AttributeUsage is declared, so the language defaults apply: any target, once per target,
	/// inherited.
	/// </summary>
	public sealed class ScimUniquenessAttribute : Attribute
	{
		public ScimUniquenessAttribute(ScimResourceUniquenessScope uniqueness = ScimResourceUniquenessScope.None)
		{
			this.Uniqueness = uniqueness;
		}

		public ScimResourceUniquenessScope Uniqueness { get; set; }
	}
}
