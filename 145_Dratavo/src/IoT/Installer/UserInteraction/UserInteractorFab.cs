/*
 * Builds the installer's user interactor: it wraps the given handler in a UserInteractor and
 * registers the database SQL command case with it, keyed by that case's id.
 */
using Dratavo.IoT.Installer.Common.UserInteraction;
using Dratavo.IoT.Installer.Common.UserInteraction.InteractionCases;
using Dratavo.IoT.Installer.UserInteraction.InteractionCases;
using System;
using System.Collections.Generic;

namespace Dratavo.IoT.Installer.UserInteraction
{
    public static class UserInteractorFab
    {
        public static IUserInteractorClient Build(Func<UserInteractionType, string, UserInteractionResult> interactionHandler)
        {
            var interactor = new UserInteractor(interactionHandler);

            // Keyed by case id, so each id can appear only once. Each case is built with the same
            // interactor it is then registered on.
            var interactionCases = new Dictionary<KnownInteractionCases, IUserInteractionCase>()
            {
                {KnownInteractionCases.DatabaseSqlCommand, new DbRelatedExceptionInteraction(interactor)},
            };

            foreach (var (key, value) in interactionCases)
            {
                interactor.RegisterInteraction(key, value);
            }

            return interactor;
        }
    }
}
