/*
 * Exposes a read-only map from a model key to its firmware interpreter.
 */
using Dratavo.Connect.SemanticEngine.Conversions;

namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    public interface IFirmwareTracker
    {
        IReadOnlyDictionary<string, IFirmwareInterpreter> ModelToInterpreterMap { get; }
    }
}
