/*
 * Entry point that passes the command-line arguments to SnmpProgram and waits for its run to
 * finish.
 */
using Dratavo.Connect.Protocols.Stacks.Snmp;

namespace Dratavo.Connect.Protocols.Stacks.Snmp;

internal class Program
{
    private static async Task Main(string[] args)
    {
        await new SnmpProgram().RunAsync(args).ConfigureAwait(false);
    }
}
