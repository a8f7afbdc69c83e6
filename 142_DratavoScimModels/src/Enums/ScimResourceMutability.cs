namespace Dratavo.Scim.Models.Enums
{
	/// <summary>
	/// Scim resource / attribute mutability characteristics
	/// </summary>
	public enum ScimResourceMutability
	{
		/// <summary>
		/// Value zero, yet AttributeCharacterstic initialises Mutability to ReadWrite instead.
		/// </summary>
		ReadOnly,

		WriteOnly,

		ReadWrite
	}
}
