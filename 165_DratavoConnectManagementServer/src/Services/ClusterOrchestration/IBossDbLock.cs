/*
 * Declares a handle to a database lock, exposing whether it is held and a way to give it up.
 */
namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration
{
	public interface IBossDbLock
	{
		bool Locked { get; }

		void Release();
	}
}
