/*
 * Declares a single asynchronous start operation for the proxy server.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Utilities
{
	public interface IProxyServer
    {
		Task StartAsync();
    }
}
