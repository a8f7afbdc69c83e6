/*
 * Returns a generator by type; T needs a public parameterless constructor.
 */
using Dratavo.Connect.Simulators.Common.FailureManager.FailureGenerators;

namespace Dratavo.Connect.Simulators.Common.FailureManager;

public interface IFailureManager
{
    T GetGenerator<T>() where T : IFailureGenerator, new();
}
