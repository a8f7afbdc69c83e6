/*
 * Routes operations through registered interaction cases and passes messages to a handler function
 * supplied by the host. The public constructor stores the handler, marks the instance initialized
 * and registers a DefaultInteraction built with this instance as its client. That way the default
 * case exists before any RegisterInteraction call. RunLogicInteractWithUserIfRequired looks up a
 * case and lets its RunSafely run the logic. InformUser calls the handler and reports a missing
 * handler or a thrown exception as NotInitialized.
 */
using System;
using Serilog;
using Dratavo.IoT.Installer.Common.UserInteraction.InteractionCases;

namespace Dratavo.IoT.Installer.Common.UserInteraction
{
    public class UserInteractor : IUserInteractorClient
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(UserInteractor));
        
        /// <summary>
        /// Shared instance built by the private constructor, with no handler and no case
        /// dictionary, so its InformUser always returns NotInitialized.
        /// </summary>
        public static UserInteractor NotInitialized { get; } = new UserInteractor();

        private bool initialized;
        private Func<UserInteractionType, string, UserInteractionResult>? interactionHandler;
        private Dictionary<KnownInteractionCases, IUserInteractionCase> interactionCases;

        private UserInteractor()
        {
            initialized = false;
        }
        
        public UserInteractor(Func<UserInteractionType, string, UserInteractionResult> interactionHandler)
        {
            this.interactionHandler = interactionHandler;
            initialized = true;
            interactionCases = new Dictionary<KnownInteractionCases, IUserInteractionCase>
            {
                { KnownInteractionCases.Default, new DefaultInteraction(this) }
            };
        }

        public void RegisterInteraction(KnownInteractionCases interactionCase, IUserInteractionCase interaction)
        {
            // Indexer assignment adds or replaces, so registering under the Default key swaps out
            // the built-in DefaultInteraction.
            interactionCases[interactionCase] = interaction;
        }

        public void RunLogicInteractWithUserIfRequired(string operationId, Action logicToRun)
        {
            interactionCases[KnownInteractionCases.Default].RunSafely(operationId,logicToRun);
        }
        
        public void RunLogicInteractWithUserIfRequired(KnownInteractionCases interactionCase, string operationId, Action logicToRun)
        {
            // An unknown case is logged as an error, and the logic still runs directly without
            // going through any case's RunSafely.
            if (!interactionCases.TryGetValue(interactionCase, out var interactionCaseHandler))
            {
                Log.Error("Failed to find a known user interaction case: interaction case - {KnownInteractionCases}, operation Id - {OperationId}. Default logic is run", interactionCase, operationId);
                logicToRun.Invoke();
                return;
            }
            
            interactionCaseHandler.RunSafely(operationId,logicToRun);
        }

        public UserInteractionResult InformUser(UserInteractionType interactionType, string message)
        {
            if (!initialized) return UserInteractionResult.NotInitialized;
            try
            {
                return interactionHandler!.Invoke(interactionType,message);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to interact with user: interaction type - {UserInteractionType}, message - {Message}",
                    interactionType, message);
            }
            
            // Reached only after the handler threw; that failure is reported as NotInitialized
            // too.
            return UserInteractionResult.NotInitialized;
        }
    }
}
