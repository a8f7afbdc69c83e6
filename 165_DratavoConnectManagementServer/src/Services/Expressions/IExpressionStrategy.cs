namespace Dratavo.Connect.ManagementServer.Services.Expressions;

/// <summary>
/// Strategy interface for evaluating expressions in different ways (sequentially, in parallel, or using compiled evaluators)
/// </summary>
public interface IExpressionStrategy
{
    /// <summary>
    /// Serializes the expression strategy to JSON.
    /// </summary>
    /// <returns>JSON string representation of the expression.</returns>
    string Serialize();

    /// <summary>
    /// Gets the collection of property codes used by this expression.
    /// </summary>
    /// <returns>Collection of property identifiers used in the expression.</returns>
    IReadOnlyCollection<string> GetPropertyIds();

    /// <summary>
    /// Evaluates the expression for a specific device by its identifier.
    /// </summary>
    /// <param name="deviceId">Device identifier.</param>
    ValueTask<string> EvaluateAsync(int deviceId);
}
