/*
 * Generators expose Init for setup and TestIfFailure, which answers per key whether to fail.
 */
namespace Dratavo.Connect.Simulators.Common.FailureManager.FailureGenerators;

public interface IFailureGenerator
{
    void Init();

    bool TestIfFailure(IFailureGeneratorKey key);
}

public interface IFailureGeneratorConfig
{
    IFailureGeneratorKey failureGeneratorKey { get; }
}
