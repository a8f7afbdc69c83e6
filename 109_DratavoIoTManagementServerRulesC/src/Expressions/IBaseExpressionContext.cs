namespace Dratavo.IoT.ManagementServer.Rules.Context.Expressions
{
    /// <summary>
    /// Interface for plane expression context.
    /// </summary>
    public interface IBaseExpressionContext
    {
        /// <summary>
        /// Property. (e.g. name)
        /// </summary>
        string Property { get; }
    }
}
