/*
 * Fallback interaction case that UserInteractor registers under KnownInteractionCases.Default; it
 * uses InteractionBase's retry behaviour unchanged.
 */
namespace Dratavo.Connect.Installer.Common.UserInteraction.InteractionCases
{
    internal class DefaultInteraction : InteractionBase
    {
        public override KnownInteractionCases InteractionCaseId { get; } = KnownInteractionCases.Default;

        public DefaultInteraction(IUserInteractorClient interactorClient) : base(interactorClient)
        { }
    }
}
