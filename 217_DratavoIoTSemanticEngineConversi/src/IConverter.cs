/*
 * A named converter that takes string arguments and returns an untyped object.
 */
namespace Dratavo.IoT.SemanticEngine.Conversions;

public interface IConverter
{
    string Name
    {
        get;
    }

    object Execute(string[] args);
}
