using Dratavo.Connect.Protocols.Stacks.Base.Communication;

namespace Dratavo.Connect.Protocols.Stacks.Onvif
{
	/// <summary>
	/// The device side of the ONVIF adapter: SOAP requests and firmware uploads over HTTP.
	/// </summary>
	internal interface IOnvifConnection : IConnection
	{
		Task<OnvifRequestResult> PerformRequestAsync(string endpoint, string payload, string requestId, TimeSpan timeout);

		Task<OnvifRequestResult> PerformFileUploadAsync(string endpoint, System.IO.Stream dataStream, TimeSpan timeout, OnvifSettings settings);
	}
}
