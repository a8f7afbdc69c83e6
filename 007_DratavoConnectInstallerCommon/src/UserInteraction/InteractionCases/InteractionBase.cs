/*
 * Runs an action and, when it throws, asks the user through the interactor client whether to
 * retry. RunSafely keeps calling RunSafelyHandler while the answer is Retry. For any other answer
 * the handler rethrows the original exception, so callers see the failure unless the user retries.
 * Subclasses can override the message building, the exception handler or the whole loop.
 */
using Serilog;
using System;

namespace Dratavo.Connect.Installer.Common.UserInteraction.InteractionCases
{
    public abstract class InteractionBase : IUserInteractionCase
    {
        public abstract KnownInteractionCases InteractionCaseId { get; }
        protected IUserInteractorClient InteractorClient { get; }
        protected static readonly ILogger Log = Serilog.Log.ForContext<InteractionBase>();
        /// <summary>
        /// {0} receives the operation name and {1} the exception message.
        /// </summary>
        protected const string MessageTemplateCommon = "Failed to perform {0}: {1}";

        public InteractionBase(IUserInteractorClient interactorClient)
        {
            InteractorClient = interactorClient;
        }

        public virtual void RunSafely(
            string operationName,
            Action logicToRun
        )
        {
            UserInteractionResult choice = UserInteractionResult.GoAhead;
            // The count is incremented before each call, so the first attempt is try 1. There is
            // no upper limit: the loop continues for as long as the user chooses Retry.
            int retryCount = 0;
            do
            {
                choice = RunSafelyHandler(operationName, logicToRun, ++retryCount);
            } while (choice == UserInteractionResult.Retry);
        }

        protected virtual UserInteractionResult RunSafelyHandler(string operationName, Action logicToRun, int retryCount)
        {
            // GoAhead is returned when the logic succeeds, which ends the loop in RunSafely.
            UserInteractionResult choice = UserInteractionResult.GoAhead;
            try
            {
                logicToRun();
            }
            catch (Exception ex)
            {
                choice = RunSafelyExceptionHandler(operationName, retryCount, ex);
                if (choice != UserInteractionResult.Retry)
                {
                    // A bare throw keeps the original stack trace. This also happens when the
                    // client answers NotInitialized, as UserInteractor does when it has no
                    // handler.
                    throw;
                }
            }
            return choice;
        }

        protected virtual UserInteractionResult RunSafelyExceptionHandler(
            string operationName,
            int retryCount,
            Exception exception
        )
        {
            Log.Error(exception, "Failed to run a logic related to the interaction case {KnownInteractionCases}, try {RetryCount} (asking a user what to do)",
                InteractionCaseId, retryCount);
            (UserInteractionType interactionType, string interactionInfoMessage) = BuildMessageForException(operationName, retryCount, exception);
            UserInteractionResult choice;
            try
            {
                // The prompt is always sent as RecoverableIssue; only the message text from
                // BuildMessageForException is passed on.
                choice = InteractorClient.InformUser(UserInteractionType.RecoverableIssue, interactionInfoMessage);
                Log.Error("User choice is {UserInteractionResult}", choice);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to inform user {InteractionInfoMessage}", interactionInfoMessage);
                // If asking the user fails, that new exception propagates in place of the original
                // one.
                throw;
            }
            return choice;
        }

        protected virtual (UserInteractionType interactionType, string interactionInfoMessage) BuildMessageForException(
            string operationName,
            int retryCount,
            Exception exeption
        )
        {
            // For example, operation "Install" and message "Access denied" give "Failed to perform
            // Install: Access denied". A null name or exception becomes "?".
            string messageContent = string.Format(MessageTemplateCommon, operationName ?? "?", exeption?.Message ?? "?");
            return (UserInteractionType.RecoverableIssue, messageContent);
        }
    }
}
