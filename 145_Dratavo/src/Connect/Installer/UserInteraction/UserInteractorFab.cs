/*
 * Builds the installer's user interactor around a handler and registers its known interaction
 * cases. Only DbRelatedException is registered, backed by DbRelatedExceptionInteraction. That case
 * is given the same interactor it is registered into.
 */
using System;
using System.Collections.Generic;
using Dratavo.Connect.Installer.Common.UserInteraction;
using Dratavo.Connect.Installer.Common.UserInteraction.InteractionCases;
using Dratavo.Connect.Installer.UserInteraction.InteractionCases;

namespace Dratavo.Connect.Installer.UserInteraction;

public static class UserInteractorFab
{
	public static IUserInteractorClient Build(Func<UserInteractionType, string, UserInteractionResult> interactionHandler)
	{
		var interactor = new Common.UserInteraction.UserInteractor(interactionHandler);

		// Adding a case means adding an entry here; the loop registers each pair in turn.
		var interactionToRegister = new Dictionary<KnownInteractionCases, IUserInteractionCase>
		{
			{ KnownInteractionCases.DbRelatedException, new DbRelatedExceptionInteraction(interactor) }
		};

		foreach (var pair in interactionToRegister)
		{
			interactor.RegisterInteraction(pair.Key, pair.Value);
		}

		return interactor;
	}
}
