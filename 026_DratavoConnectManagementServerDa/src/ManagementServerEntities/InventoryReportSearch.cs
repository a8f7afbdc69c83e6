/*
 * Holds the in-memory state of one running inventory report search and, unlike the entity classes
 * nearby, implements no IDatabaseEntity. It records the report and starting user, a PaStates map
 * keyed by int, start and estimated finish times, flags for the confirmation and final phases, a
 * SemaphoreSlim, a Timer and a failed count.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public class InventoryReportSearch
    {
        public int ReportId { get; set; }
        public string SearchId { get; set; }
        public int StartedByUserId { get; set; }
        public Dictionary<int, InventoryReportSearchPaInfo> PaStates { get; set; }
        public DateTimeOffset StartedAt { get; set; }
        public DateTimeOffset FinishAtEstimated { get; set; }
        public bool IsUserWaitStartConfirmation { get; set; }
        public bool IsFinalLogicStarted { get; set; }
        public bool IsConfirmationLogicStarted { get; set; }
        public SemaphoreSlim StartConfirmationLocker { get; set; }
        public Timer TimeoutTimer { get; set; }
        public int FailedPaCount { get; set; }
    }
}
