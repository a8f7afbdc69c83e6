/*
 * Entry point that hands the command-line arguments to MqttProgram and awaits its run.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt;

internal class Program
{
    private static async Task Main(string[] args)
    {
        await new MqttProgram().RunAsync(args).ConfigureAwait(false);
    }
}
