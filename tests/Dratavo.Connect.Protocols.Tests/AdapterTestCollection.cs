using Xunit;

namespace Dratavo.Connect.Protocols.Tests;

/// <summary>
/// The adapter programs keep their settings in one Connect data folder, so their tests run one after another.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class AdapterTestCollection
{
    public const string Name = "Adapter programs";
}
