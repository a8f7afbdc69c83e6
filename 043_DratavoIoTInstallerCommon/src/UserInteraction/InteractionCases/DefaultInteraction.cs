/*
 * Default interaction case: passes its client to InteractionBase and reports
 * KnownInteractionCases.Default as its identifier, adding nothing else.
 */
namespace Dratavo.IoT.Installer.Common.UserInteraction.InteractionCases;

internal class DefaultInteraction : InteractionBase
{
    public override KnownInteractionCases InteractionCaseId => KnownInteractionCases.Default;

    public DefaultInteraction(IUserInteractorClient interactorClient) : base(interactorClient)
    {
    }
}
