/*
 * Entry point that passes the command-line arguments to RestProgram and awaits its run.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest
{
    class Program
    {
        static async Task Main(string[] args)
        {
            var restProgram = new RestProgram();
            await restProgram.RunAsync(args).ConfigureAwait(false);
        }
    }
}
