/*
 * Entry point that runs the MQTT RPC program host with the command-line arguments.
 */
using System.Threading.Tasks;

namespace Dratavo.IoT.Protocols.Stacks.MqttRpc
{
    internal class Program
    {
        private static async Task Main(string[] args)
        {
            await new MqttRpcProgram().RunAsync(args).ConfigureAwait(false);
        }
    }
}
