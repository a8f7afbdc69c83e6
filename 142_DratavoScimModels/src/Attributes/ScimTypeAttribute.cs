/*
 * Carries settable Id, Name and Description strings, and can be applied to any target, repeatedly
 * and without inheritance.
 */
namespace Dratavo.Scim.Models.Attributes
{
	using System;

	[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
	public sealed class ScimTypeAttribute : Attribute
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }
	}
}
