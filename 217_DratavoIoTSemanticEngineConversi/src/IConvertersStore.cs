namespace Dratavo.IoT.SemanticEngine.Conversions;

/// <summary>
/// Store of converters keyed by name, adding a lookup typed for converters.
/// </summary>
public interface IConvertersStore : IScriptsStore<IConverter>
{
    /// <summary>
    /// Retrieves a converter by its name.
    /// </summary>
    /// <param name="name">The name of the converter to retrieve.</param>
    /// <param name="converter">When this method returns, contains the converter associated with the specified name, if the converter is found; otherwise, <see
    /// langword="null"/>. This parameter is passed uninitialized.</param>
    /// <returns><see langword="true"/> if a converter with the specified name is found; otherwise, <see langword="false"/>.</returns>
    bool TryGetConverter(string name, out IConverter converter);
}
