/*
 * Base for converters: it fixes the Name used as the store key and leaves Execute to subclasses.
 */
namespace Dratavo.Connect.SemanticEngine.Conversions;

public abstract class Converter : IConverter
{
    public string Name { get; }

    protected Converter(string name)
    {
        Name = name;
    }

    public abstract object Execute(string[] args);
}
