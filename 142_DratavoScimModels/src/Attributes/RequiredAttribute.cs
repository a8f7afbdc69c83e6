/*
 * Marker attribute with no data that can be applied to a property more than once.
 */
namespace Dratavo.Scim.Models.Attributes
{
	using System;

	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
	public sealed class RequiredAttribute : Attribute
	{
		public RequiredAttribute()
		{
		}
	}
}
