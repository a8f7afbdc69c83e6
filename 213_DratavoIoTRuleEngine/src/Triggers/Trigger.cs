using System;

namespace Dratavo.IoT.RuleEngine.Triggers
{
    /// <summary>
    /// Trigger defines how and when rules are fired or triggered on. Rule can have
    /// different types of Triggers. The abstract class Trigger provides a blueprint of
    /// generic methods that any trigger should satisfy. 
    /// </summary>
    internal abstract class Trigger : ITrigger
    {
        /// <summary>
        /// An event that is raised whenever the rule is being triggered.
        /// It is raised using <see cref="OnTriggerFired"/>
        /// </summary>
        public event EventHandler TriggerFired;
        /// <summary>
        /// The key is used to identify a trigger updating. It is also used to generate
        /// unique id for a trigger/job
        /// </summary>
        public string TriggerKey { get; protected set; }
        /// <summary>
        /// Method starts the trigger and makes it ready to be fired
        /// </summary>
        public abstract void Start();
        /// <summary>
        /// Method stops the trigger, so the previously scheduled rule
        /// wont be triggered anymore.
        /// </summary>
        public abstract void Stop();
        /// <summary>
        /// Method deletes the trigger form the schedulers job stack
        /// </summary>
        public abstract void Delete();

        /// <summary>
        /// Method raises the trigger.
        /// </summary>
        /// <param name="eventArgs">Event contains the details about the
        /// results of the evaluation.</param>
        protected void OnTriggerFired(EventArgs eventArgs)
        {
            // The null-conditional invoke makes firing with no subscriber a no-op. Handlers run
            // synchronously on the thread that fires, with this trigger as sender. Rule relies on
            // that when it reads back the result that its handler wrote during an evaluation.
            TriggerFired?.Invoke(this, eventArgs);
        }
    }
}
