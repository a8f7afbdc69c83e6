/*
 * Declares how converters are loaded from a directory or a single file, looked up by name, and
 * then run with string arguments to produce a string.
 */
namespace Dratavo.IoT.SemanticEngine.Conversions;

public interface IConversionEngine
{
    bool LoadConverters(string directory);

    bool LoadConverter(string file);

    bool TryGetConverter(string name, out IConverter converter);

    string ExecuteFunction(IConverter converter, string[] args);
}
