using Dratavo.HelpDesk.Framework.SelfHost;

namespace Dratavo.HelpDesk.Service.Device.RestApi
{
	/// <summary>
	/// Self-hosted service bootstrapper for the "device" API (its models are the remote-control responses).
	/// </summary>
	public class Startup : ServiceStartup
	{
		public const string ServiceName = "device";

		public override string ConfigSectionName => ServiceName;
	}
}
