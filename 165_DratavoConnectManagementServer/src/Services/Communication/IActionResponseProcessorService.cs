/*
 * Declares a disposable service that is started with Run and processes incoming action responses
 * against a database context.
 */
using System;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services.Communication
{
	public interface IActionResponseProcessorService : IDisposable
	{
		void Run();

		Task ProcessActionResponseAsync(ApplicationDbContext context, ActionResponse actionResponse);
	}
}
