/*
 * Names the two trap formats a trap can use, Trapv1 and Trapv2.
 */
namespace Dratavo.Connect.Protocols.Stacks.Snmp.Utilities.Definitions
{
    public enum TrapVersion
    {
        Trapv1,
        Trapv2
    }
}
