using System;

namespace Dratavo.IoT.RuleEngine.Triggers
{
    /// <summary>
    /// ITrigger interaface is separeted from Trigger because of some future
    /// restructuring reasons.
    /// </summary>
    internal interface ITrigger
    {
        event EventHandler TriggerFired;
        /// <summary>
        /// The same key names the scheduler job and is reported as RuleKey.
        /// </summary>
        string TriggerKey { get; }
        void Start();
        void Stop();
        void Delete();
    }
}
