/*
 * Routes work that may need user input to registered interaction cases, and forwards questions to
 * a handler delegate supplied by the host. The public constructor registers DefaultInteraction
 * with itself as the client, so a case's retry prompt returns through InformUser to the handler.
 * NotInitialized is a shared instance with no handler and no cases; its InformUser answers
 * NotInitialized, which makes interaction cases rethrow instead of retrying.
 */
using Serilog;
using System;
using System.Collections.Generic;

namespace Dratavo.Connect.Installer.Common.UserInteraction
{
    public class UserInteractor : IUserInteractorClient
    {
        /// <summary>
        /// Built through the private constructor, so initialized is false and neither the handler
        /// nor the case map is set.
        /// </summary>
        public static UserInteractor NotInitialized { get; } = new UserInteractor();
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(UserInteractor));

        private bool initialized;
        private Func<UserInteractionType, string, UserInteractionResult>? interactionHandler;

        private Dictionary<KnownInteractionCases, InteractionCases.IUserInteractionCase> interactionCases;

        private UserInteractor()
        {
            initialized = false;
        }

        public UserInteractor(Func<UserInteractionType, string, UserInteractionResult> interactionHandler)
        {
            this.interactionHandler = interactionHandler;
            initialized = true;
            interactionCases = new Dictionary<KnownInteractionCases, InteractionCases.IUserInteractionCase>()
            {
                {KnownInteractionCases.Default, new InteractionCases.DefaultInteraction(this)},
            };
        }

        public void RegisterInteraction(
            KnownInteractionCases interactionCase,
            InteractionCases.IUserInteractionCase interaction
        )
        {
            // The indexer replaces any existing registration for the same case, including Default.
            interactionCases[interactionCase] = interaction;
        }

        public void RunLogicInteractWithUserIfRequired(
            string operationId,
            Action logicToRun
        )
        {
            // This overload always uses the Default case.
            interactionCases[KnownInteractionCases.Default].RunSafely(operationId, logicToRun);
        }

        public void RunLogicInteractWithUserIfRequired(
            KnownInteractionCases interactionCase,
            string operationId,
            Action logicToRun
        )
        {
            // For an unknown case, the error is logged and the logic runs once directly, with no
            // retry prompt, so its exceptions propagate.
            if (!interactionCases.TryGetValue(interactionCase, out InteractionCases.IUserInteractionCase? interaction))
            {
                Log.Error("Failed to find a known user interaction case: interaction case - {KnownInteractionCases}, operation Id - {OperationId}. Default logic is run", interactionCase, operationId);
                logicToRun();
                return;
            }

            interaction.RunSafely(operationId, logicToRun);
        }

        public UserInteractionResult InformUser(UserInteractionType interactionType, string message)
        {
            // Without a handler, NotInitialized is returned and no prompt is shown.
            if (!initialized)
            {
                return UserInteractionResult.NotInitialized;
            }

            try
            {
                // Handler exceptions are logged and turned into NotInitialized, so the calling
                // case rethrows the original exception.
                return interactionHandler!(interactionType, message);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to interact with user: interaction type - {UserInteractionType}, message - {Message}", interactionType, message);
                return UserInteractionResult.NotInitialized;
            }
        }
    }
}
