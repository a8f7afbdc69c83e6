namespace Dratavo.Connect.Installer.Common.UserInteraction;

public enum UserInteractionResult
{
	/// <summary>
	/// Value 0, the default, so an unset result reads as NotInitialized.
	/// </summary>
	NotInitialized,

	/// <summary>
	/// LogicToRun completed successfully, or error ignored
	/// </summary>
	GoAhead,

	/// <summary>
	/// Error resolved, repeat LogicToRun
	/// </summary>
	Retry
}
