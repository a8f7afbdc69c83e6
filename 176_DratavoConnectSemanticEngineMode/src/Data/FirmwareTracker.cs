using System.Collections.ObjectModel;
using Dratavo.Connect.SemanticEngine.Conversions;

namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    /// <inheritdoc />
    public class FirmwareTracker : IFirmwareTracker
    {
        /// <inheritdoc />
        public IReadOnlyDictionary<string, IFirmwareInterpreter> ModelToInterpreterMap { get; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="FirmwareTracker" /> class.
        /// </summary>
        /// <param name="mapping">The mapping.</param>
        public FirmwareTracker(IDictionary<string, IFirmwareInterpreter> mapping)
        {
            // The wrapper is read-only but keeps the caller's dictionary. Later changes to that
            // mapping still show through.
            ModelToInterpreterMap = new ReadOnlyDictionary<string, IFirmwareInterpreter>(mapping);
        }
    }
}
