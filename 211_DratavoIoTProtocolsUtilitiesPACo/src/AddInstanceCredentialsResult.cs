/*
 * Holds two result flags and a list of unreachable API instance addresses, which starts empty
 * rather than null.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    public class AddInstanceCredentialsResult
    {
        public bool NoInstancesToRegister { get; set; }

        public bool InstancesHaveValidFormat { get; set; }

        public IList<string> UnreachableApiInstanceAddresses { get; set; } = new List<string>();
    }
}
