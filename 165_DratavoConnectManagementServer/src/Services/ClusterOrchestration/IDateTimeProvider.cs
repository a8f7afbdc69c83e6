using System;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration
{
	/// <summary>
	/// Defines a DateTimeOffset that supports delayed processing outside of execution.
	/// </summary>
	public interface IDateTimeProvider
	{
		/// <summary>
		/// Gets a System.DateTimeOffset object that is set to the current date and time.
		/// Specifically, this is the current Coordinated Universal Time (UTC) with a zero offset.
		/// </summary>
		public DateTimeOffset UtcNow { get; }
	}
}
