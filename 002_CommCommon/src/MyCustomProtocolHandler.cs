/*
 * Implements IProtocolHandler with empty connect and close hooks and a Process that returns false
 * for every stream without reading from it.
 */
using Serilog;
using Dratavo.Comm;
using static Dratavo.Comm.Log;
using Dratavo.Comm.Protocol;
using Dratavo.Connect.Common.Extensions;
using System.IO.Compression;
using System.Reflection;

namespace CommCommon {
	class MyCustomProtocolHandler : IProtocolHandler
	{
		private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

		public void OnClosed(IConnection connection)
		{
		}
		public void OnConnected(IConnection connection)
		{
		}

		public bool Process(IConnection connection, System.IO.Stream stream)
		{
			return false;
		}
	}
}
