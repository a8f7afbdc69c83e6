namespace Dratavo.Connect.Simulators.Common.FailureManager.FailureGenerators;

/// <summary>
/// Identifies one failure configuration inside a generator; keys are compared by value.
/// </summary>
public interface IFailureGeneratorKey
{
}

/// <summary>
/// Key made of an operation name and the kind of failure, e.g. ("download", FailureType.Timeout).
/// </summary>
public record FailureGeneratorStringFailTypeKey(string name, FailureType failureType) : IFailureGeneratorKey;
