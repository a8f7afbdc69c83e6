using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Dratavo.Cryptography.Scep.Transport.Response
{
    /// <summary>
    /// The capabilities a SCEP server listed in its GetCACaps reply, in the order it listed them.
    /// </summary>
    public class Capabilities : ReadOnlyCollection<Capability>
    {
        public Capabilities(IList<Capability> capabilities) : base(capabilities)
        {
        }
    }
}
