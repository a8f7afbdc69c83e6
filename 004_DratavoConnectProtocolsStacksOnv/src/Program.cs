/*
 * Entry point that runs the ONVIF program with the command-line arguments.
 */
using Dratavo.Connect.Protocols.Stacks.Base;

namespace Dratavo.Connect.Protocols.Stacks.Onvif;

static class Program
{
	static async Task Main(string[] args)
	{
		await new OnvifProgram().RunAsync(args).ConfigureAwait(false);
	}
}
