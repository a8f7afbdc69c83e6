/*
 * Entry point: runs the MQTT program asynchronously with the command-line arguments.
 */
using System.Threading.Tasks;

namespace Dratavo.Connect.Protocols.Stacks.Mqtt
{
    internal class Program
    {
        private static async Task Main(string[] args) => await new MqttProgram().RunAsync(args).ConfigureAwait(false);
    }
}
