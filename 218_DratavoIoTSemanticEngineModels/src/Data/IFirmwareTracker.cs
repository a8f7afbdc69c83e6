/*
 * Maps each unique identifier to its firmware interpreter, and exposes the map read-only.
 */
using System.Collections.Generic;
using Dratavo.IoT.SemanticEngine.Conversions;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public interface IFirmwareTracker
    {
        IReadOnlyDictionary<string /*uniqueIdentifier*/, IFirmwareInterpreter /*interpreter*/> ModelToInterpreterMap { get; }
    }
}
