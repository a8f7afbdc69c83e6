/*
 * Turns a failed database operation into a recoverable issue. The message is the resource text, a
 * colon, a new line, then the exception's message; the operation name and retry count are not
 * used. RecoverableIssue is the type BaseInstallForm.GetUserInteraction answers with a Try again /
 * Abort dialog.
 */
using System;
using Dratavo.Connect.Installer.Common.UserInteraction;
using Dratavo.Connect.Installer.Common.UserInteraction.InteractionCases;
using Dratavo.Connect.Installer.Properties;

namespace Dratavo.Connect.Installer.UserInteraction.InteractionCases;

internal class DbRelatedExceptionInteraction : InteractionBase
{
	public DbRelatedExceptionInteraction(IUserInteractorClient interactorClient)
		: base(interactorClient)
	{
	}

	public override KnownInteractionCases InteractionCaseId => KnownInteractionCases.DbRelatedException;

	protected override (UserInteractionType interactionType, string interactionInfoMessage) BuildMessageForException(
		string operationName, int retryCount,
		Exception exception) =>
		(UserInteractionType.RecoverableIssue, Resources.DBSQL_OperationFailed + ":" + Environment.NewLine + exception.Message);
}
