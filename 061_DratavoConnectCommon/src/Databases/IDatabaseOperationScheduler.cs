/*
 * Takes an async handler for an implementation to run under its own scheduling.
 */
using System;
using System.Threading.Tasks;

namespace Dratavo.Connect.Common.Databases;

public interface IDatabaseOperationScheduler
{
    Task ScheduleAsync(Func<Task> handler);
}
