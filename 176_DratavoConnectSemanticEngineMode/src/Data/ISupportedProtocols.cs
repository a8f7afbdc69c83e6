/*
 * Declares a contract that yields protocol names as a sequence of strings.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    public interface ISupportedProtocols
    {
        IEnumerable<string> GetSupportedProtocols();
    }
}
