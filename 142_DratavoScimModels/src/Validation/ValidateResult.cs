namespace Dratavo.Scim.Models.Validation
{
	/// <summary>
	/// Scim Validation Result
	/// </summary>
	public enum ValidateResult
	{
		/// <summary>
		/// Result success
		/// </summary>
		Success
		,

		/// <summary>
		/// Result invalid client.
		/// </summary>
		Invalid_Client
		,

		/// <summary>
		/// Result invalid Scope.
		/// </summary>
		Invalid_Scope
	}
}
