/*
 * Builds a BaseDataCollector that needs no input.
 */
namespace Dratavo.XTSocket.Transform.Collectors.Factories.Interfaces
{
    internal interface ISchemaCollectorFactory
    {
        BaseDataCollector Create();
    }
}
