/*
 * Process entry point that runs OnvifProgram with the command-line arguments and awaits its
 * completion.
 */
using System;
using System.Threading.Tasks;

namespace Dratavo.IoT.Protocols.Stacks.Onvif
{
    internal class Program
    {
        private static async Task Main(string[] args)
        {
            await new OnvifProgram()
                .RunAsync(args)
                .ConfigureAwait(false);
        }
    }
}
