namespace Dratavo.IoT.ManagementServer.Rules.Context.Actions
{
    /// <summary>
    /// Interface for action context which is meant to be used with a selection (requires a selection to define scope). Selection can be any of the pre-defined or customsers custom selections.
    /// </summary>
    public interface ISelectionActionContext : IBaseActionContext
    {
        /// <summary>
        /// Receptor, channel or arbitrary selection. Can be a custom selection or a pre-defined one. (e.g. device)
        /// </summary>
        string Selection { get; }
    }
}
