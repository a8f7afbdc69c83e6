namespace Dratavo.Scim.Models.Validation
{
	/// <summary>
	/// Scim Validation Rule Type
	/// </summary>
	public enum ValidationRuleType
	{
		/// <summary>
		/// Check value is required
		/// </summary>
		Required,
		/// <summary>
		/// Check duplicate
		/// </summary>        
		Uniqueness
	}
}
