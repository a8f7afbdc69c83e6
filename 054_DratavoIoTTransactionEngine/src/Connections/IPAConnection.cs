/*
 * Contract for sending string data to a stack id, returning a bool.
 */
namespace Dratavo.IoT.TransactionEngine.Connections
{
    internal interface IPAConnection
    {
        bool SendMessage(string stackId, string data);
    }
}
