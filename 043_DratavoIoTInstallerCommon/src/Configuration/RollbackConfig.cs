/*
 * Collects what a rollback needs. Its steps form a stack where adding the current top step again
 * is ignored and adding a deeper one again throws.
 */
#nullable enable
using System;
using System.Collections.Generic;
using Dratavo.IoT.Common.Installer;

namespace Dratavo.IoT.Installer.Common.Configuration
{
    internal class RollbackConfig
    {
        private readonly Stack<RollbackSteps> steps = new();

        /// <summary>
        /// ToArray on a Stack lists the most recent step first; for example, pushing A then B
        /// yields [B, A].
        /// </summary>
        public RollbackSteps[] Steps => steps.ToArray();

        public void AddStep(RollbackSteps step)
        {
            if (steps.Count > 0 && steps.Peek() == step)
            {
                return;
            }

            if (steps.Contains(step))
            {
                throw new Exception("Can't add rollback step. It's already in the rollback stack, but not at the top");
            }

            steps.Push(step);
        }

        public List<(BackupFilesType, string, string)> DirectoriesToRestore = new();

        public List<string> DirectoriesToSkipBackup = new();

        public string? TempFolder { get; set; }

        public Exception? Exception { get; set; }

        public IEnumerable<ServiceNamesEnum>? InstalledSericesInfo { get; set; }
    }
}
