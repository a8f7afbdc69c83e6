/*
 * Counts simulated steps and signals when a step should emulate an issue or a timeout. The two
 * counters run down independently and refill on reaching zero, so each emulation repeats
 * periodically.
 */
namespace Dratavo.Connect.Simulators.GenericThermal.Helpers
{
    /// <summary>
    /// Contains logic about when and how the issues should take place.
    /// </summary>
    internal class IssueScheduler
    {
        private readonly bool enabled;

        private int stepsBeforeIssue;
        private int stepsBeforeTimeout;

        private readonly int stepsBeforeTimeoutOriginal;
        private readonly int stepsBeforeIssueOriginal;

        public IssueScheduler(int? stepsBeforeIssue, int? stepsBeforeTimeout)
        {
            enabled = stepsBeforeIssue != null || stepsBeforeTimeout != null;

            // The stored count is one more than the steps to skip. For example, 2 becomes 3, so
            // calls return false, false, true and then repeat. A null input gives 0, which
            // decrements below zero and never fires.
            this.stepsBeforeIssue = stepsBeforeIssue != null ? (int) stepsBeforeIssue + 1 : 0;
            stepsBeforeIssueOriginal = this.stepsBeforeIssue;

            this.stepsBeforeTimeout = stepsBeforeTimeout != null ? (int) stepsBeforeTimeout + 1 : 0;
            stepsBeforeTimeoutOriginal = this.stepsBeforeTimeout;
        }

        public bool EmulateIssueForThisStep()
        {
            if (!enabled) return false;

            // The decrement is atomic, so among concurrent callers only one sees exactly zero per
            // cycle.
            if (Interlocked.Decrement(ref stepsBeforeIssue) != 0)
                return false;

            Interlocked.Add(ref stepsBeforeIssue, stepsBeforeIssueOriginal);
            return true;
        }

        public bool EmulateTimeoutForThisStep()
        {
            if (!enabled) return false;

            if (Interlocked.Decrement(ref stepsBeforeTimeout) != 0)
                return false;

            Interlocked.Add(ref stepsBeforeTimeout, stepsBeforeTimeoutOriginal);
            return true;
        }
    }
}
