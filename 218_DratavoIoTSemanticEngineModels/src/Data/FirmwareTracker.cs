/*
 * Exposes a string-keyed map of firmware interpreters as a read-only dictionary.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Dratavo.IoT.SemanticEngine.Conversions;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public class FirmwareTracker : IFirmwareTracker
    {
        public IReadOnlyDictionary<string, IFirmwareInterpreter> ModelToInterpreterMap { get; }

        public FirmwareTracker(IDictionary<string, IFirmwareInterpreter> mapping)
        {
            // ReadOnlyDictionary wraps the given dictionary without copying it, so changes the
            // caller later makes to it still appear here.
            ModelToInterpreterMap = new ReadOnlyDictionary<string, IFirmwareInterpreter>(mapping);
        }
    }
}
