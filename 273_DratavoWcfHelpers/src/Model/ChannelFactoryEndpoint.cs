/*
 * Client endpoint settings: a target address, a binding name as text, and a flag for behavior
 * logging.
 */
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.WcfHelpers.Model
{
    public class ChannelFactoryEndpoint
    {
        public string Address { get; set; }
        
        public string Binding { get; set; }
        
        public bool ShouldLogBehavior { get; set; }
    }
}
