using Xunit;

namespace Dratavo.Connect.Protocols.Tests;

/// <summary>
/// The adapter keeps its settings in one Connect data folder, so its tests run one after another.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class AdapterTestCollection
{
    public const string Name = "REST adapter program";
}
