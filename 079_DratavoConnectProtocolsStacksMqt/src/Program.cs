/*
 * Entry point: runs MqttRpcProgram with the command-line arguments and awaits it.
 */
using System.Threading.Tasks;

namespace Dratavo.Connect.Protocols.Stacks.MqttRpc
{
    internal class Program
    {
        static async Task Main(string[] args)
        {
            await new MqttRpcProgram().RunAsync(args).ConfigureAwait(false);
        }
    }
}
