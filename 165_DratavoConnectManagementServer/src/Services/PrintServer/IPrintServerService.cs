/*
 * Contract for a print server: asynchronous initialization, disposal, and sending protocol
 * messages to clients.
 */
using Dratavo.Comm.Protocol;

using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.PrintServer;

public interface IPrintServerService
{
	Task Initialize();
	void Dispose();
	bool SendMessage(string clientId, Message msg);
}
