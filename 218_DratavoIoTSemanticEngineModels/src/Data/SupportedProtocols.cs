/*
 * Keeps a caller-supplied list of protocol names and hands it back as a sequence.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public class SupportedProtocols : ISupportedProtocols
    {
        private List<string> protocols { get; }

        public SupportedProtocols(List<string> protocols)
        {
            // Stores the reference itself, so later edits by the caller stay visible; null is kept
            // and later returned.
            this.protocols = protocols;
        }

        public IEnumerable<string> GetSupportedProtocols()
        {
            return protocols;
        }
    }
}
