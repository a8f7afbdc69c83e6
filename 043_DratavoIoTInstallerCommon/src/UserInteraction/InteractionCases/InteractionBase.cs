/*
 * Runs an action and, when it throws, asks the user through the interactor client what to do,
 * repeating the action for as long as the user picks Retry. RunSafely loops over RunSafelyHandler
 * with a growing attempt count. The handler passes an exception to RunSafelyExceptionHandler,
 * which logs it, builds the message through BuildMessageForException and returns the user's
 * choice. Any choice other than Retry rethrows the original exception, and derived classes may
 * override each step.
 */
using System;
using Serilog;
using Dratavo.IoT.Installer.Common.UserInteraction.Interactors;

namespace Dratavo.IoT.Installer.Common.UserInteraction.InteractionCases;

public abstract class InteractionBase : IUserInteractionCase
{
    protected static readonly ILogger Log = Serilog.Log.ForContext(typeof(InteractionBase));

    protected const string MessageTemplateCommon = "Failed to perform {0}: {1}";

    protected IUserInteractorClient InteractorClient { get; }

    public InteractionBase(IUserInteractorClient interactorClient)
    {
        this.InteractorClient = interactorClient;
    }

    public abstract KnownInteractionCases InteractionCaseId { get; }

    /// <summary>
    /// The loop ends when an attempt returns anything other than Retry, and a successful run
    /// returns GoAhead. retryCount is 1 on the first attempt, so it counts attempts rather than
    /// retries.
    /// </summary>
    public virtual void RunSafely(string operationName, Action logicToRun)
    {
        UserInteractionResult interactionResult = UserInteractionResult.GoAhead;
        int retryCount = 0;

        // retry while the user wants to retry
        do
        {
            retryCount++;

            interactionResult = RunSafelyHandler(operationName, logicToRun, retryCount);
        }
        while (interactionResult == UserInteractionResult.Retry);
    }

    protected virtual UserInteractionResult RunSafelyHandler(string operationName,
                                                             Action logicToRun,
                                                             int retryCount)
    {
        UserInteractionResult interactionResult = UserInteractionResult.GoAhead;

        try
        {
            logicToRun();
        }
        catch (Exception exception)
        {
            interactionResult = RunSafelyExceptionHandler(operationName, retryCount, exception);
            // The bare throw keeps the original stack trace; only Retry is swallowed, so that
            // RunSafely can try again.
            if (interactionResult != UserInteractionResult.Retry)
            {
                throw;
            }
        }

        return interactionResult;
    }

    protected virtual UserInteractionResult RunSafelyExceptionHandler(string operationName, int retryCount, Exception exception)
    {
        Log.Error(exception, "Failed to run a logic related to the interaction case {KnownInteractionCases}, try {RetryCount} (asking a " +
                  "user what to do)", InteractionCaseId, retryCount);

        var (_, infoMessage) = BuildMessageForException(operationName, retryCount, exception);

        UserInteractionResult interactionResult;
        try
        {
            interactionResult =
                InteractorClient.InformUser(UserInteractionType.RecoverableIssue, infoMessage);
            Log.Error("User choice is {UserInteractionResult}", interactionResult);
        }
        catch (Exception exInformUser)
        {
            Log.Error(exInformUser, "Failed to inform user {InteractionInfoMessage}", infoMessage);
            throw;
        }

        return interactionResult;
    }

    protected virtual (UserInteractionType, string)BuildMessageForException(string operationName, int retryCount, Exception exeption)
    {
        // A null operation name or exception falls back to "?". For example, operation "copy
        // files" with message "Access denied" gives "Failed to perform copy files: Access denied".
        // RunSafelyExceptionHandler ignores the returned type and passes RecoverableIssue itself.
        string messageToLog = string.Format(MessageTemplateCommon, operationName ?? "?", exeption?.Message ?? "?");
        return (UserInteractionType.RecoverableIssue, messageToLog);
    }
}
