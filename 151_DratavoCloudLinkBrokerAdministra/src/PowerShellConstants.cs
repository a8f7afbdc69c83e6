namespace Dratavo.CloudLink.Broker.Administration
{
	/// <summary>
	/// PowerShell global constants.
	/// </summary>
	internal static class PowerShellConstants
	{
		/// <summary>
		/// Audit stream.
		/// </summary>
		/// <remarks>
		/// User is expected not to manually add information to this stream.
		/// </remarks>
		public const string AuditStream = "Audit";

		/// <summary>
		/// General stream.
		/// </summary>
		public const string GeneralStream = "General";

		/// <summary>
		/// Error stream.
		/// </summary>
		public const string ErrorStream = "Error";
	}
}
