/*
 * Base for converters: fixes the name at construction and leaves Execute to subclasses.
 */
namespace Dratavo.IoT.SemanticEngine.Conversions
{
    public abstract class Converter : IConverter
    {
        protected Converter(string name) => Name = name;

        public string Name { get; }

        public abstract object Execute(string[] args);
    }
}
