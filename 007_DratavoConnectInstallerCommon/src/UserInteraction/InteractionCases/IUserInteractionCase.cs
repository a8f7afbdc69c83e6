/*
 * Handler for one known interaction case, wrapping a named operation's logic.
 */
namespace Dratavo.Connect.Installer.Common.UserInteraction.InteractionCases;

public interface IUserInteractionCase
{
	KnownInteractionCases InteractionCaseId { get; }

	void RunSafely(
		string operationName,
		Action logicToRun);
}
