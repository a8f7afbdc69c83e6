/*
 * Holds the state needed to undo an install: a stack of rollback steps with no repeats, the
 * directories to restore or to leave out of backup, and the temp folder, failure, installed
 * services and version recorded along the way.
 */
using System;
using System.Collections.Generic;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Installer;

namespace Dratavo.Connect.Installer.Common.Configuration
{
    internal class RollbackConfig
    {
        private readonly Stack<RollbackSteps> steps = new Stack<RollbackSteps>();
        /// <summary>
        /// Stack.ToArray puts the top first, so steps come out newest first.
        /// </summary>
        public RollbackSteps[] Steps => steps.ToArray();

        public List<(BackupFilesType backupFilesType, string srcDirectory, string destDirectory)> DirectoriesToRestore = new();
        public List<string> DirectoriesToSkipBackup = new();

        public void AddStep(RollbackSteps step)
        {
            // Adding the step already on top again does nothing, while a step buried deeper
            // throws, so each step is on the stack only once.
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

        public string TempFolder { get; set; }
        public Exception Exception { get; set; }
        public IEnumerable<ServiceNamesEnum> InstalledServicesInfo { get; set; }
        public ProductVersion ServiceInstallVersion { get; set; }
    }
}
