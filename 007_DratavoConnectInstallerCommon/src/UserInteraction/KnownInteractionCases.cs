namespace Dratavo.Connect.Installer.Common.UserInteraction;

public enum KnownInteractionCases
{
	/// <summary>
	/// Default is 0, so an unset case never selects DbRelatedException.
	/// </summary>
	Default,

	/// <summary>
	/// This means we expect some SQL connection / reading / writing error and interact with user to find a reason
	/// and may give a user a chance to fix DB issues manually
	/// </summary>
	DbRelatedException
}
