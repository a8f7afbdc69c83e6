/*
 * Runs logic under an operation id, involving the user only if required; InformUser returns the
 * user's resulting decision.
 */
namespace Dratavo.Connect.Installer.Common.UserInteraction;

public interface IUserInteractorClient
{
	void RunLogicInteractWithUserIfRequired(
		string operationId,
		Action logicToRun);

	void RunLogicInteractWithUserIfRequired(
		KnownInteractionCases interactionCase,
		string operationId,
		Action logicToRun);

	UserInteractionResult InformUser(
		UserInteractionType interactionType,
		string message);
}
