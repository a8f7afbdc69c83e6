namespace Dratavo.Scim.Models.Enums
{
	/// <summary>
	/// Scim resource / attribute returned characteristics
	/// </summary>
	public enum Returned
	{
		/// <summary>
		/// Sole defined value; new AttributeCharacterstic instances start with it.
		/// </summary>
		Default
	}
}
