/*
 * Awaits the next pipeline step and does nothing else with the request or response.
 */
using System;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.OwinMiddleware
{
	internal class GzipMiddleware {
		public async Task Invoke(Func<Task> next)
		{
			await next.Invoke();
		}
	}
}
