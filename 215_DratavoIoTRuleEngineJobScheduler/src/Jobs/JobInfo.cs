/*
 * Bundles the caller's job, its key and its schedule so that a JobTrigger can carry them together.
 */
namespace Dratavo.IoT.RuleEngine.JobScheduler.Jobs
{
    internal class JobInfo
    {
	    internal JobInfo(IScheduledJob job, string jobKey, Schedule schedule)
	    {
		    Job = job;
		    JobKey = jobKey;
		    Schedule = schedule;
	    }

		internal IScheduledJob Job { get; }
	    internal string JobKey { get; }
	    internal Schedule Schedule { get; }

    }
}
