/*
 * Message of type 3 with no fields or payload of its own.
 */
namespace Dratavo.Comm.Protocol
{
    public sealed class CommPulseMsg : Message
    {
        public CommPulseMsg() : base(3)
        {
        }
    }
}
