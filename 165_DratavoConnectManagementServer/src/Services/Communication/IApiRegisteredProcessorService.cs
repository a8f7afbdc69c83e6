/*
 * Declares a disposable service, started with Run, that handles ApiRegistered messages from
 * protocol adapters.
 */
using System;
using System.Runtime.InteropServices.JavaScript;
using System.Threading.Tasks;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Logging;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services.Communication
{
	public interface IApiRegisteredProcessorService : IDisposable
	{
        void Run();
		/// <summary>
		/// Each message is processed within the database context supplied by the caller, so the
		/// caller owns that context's lifetime and saving.
		/// </summary>
		Task ProcessApiRegisteredAsync(ApplicationDbContext context, ApiRegistered apiRegistered);
	}
}
