namespace Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking
{
    /// <summary>
    /// Result of a distributed action, including supplementary information
    /// </summary>
    public class ActionResultContext
    {
        /// <summary>
        /// Success of the execution of a distributed action
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// State of the execution of a distributed action. True means all actions are successfully executed or failed.
        /// </summary>
        public bool Final { get; private set; }

        /// <summary>
        /// Reason for the state of execution
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Associated ID in the Associated table to identify the source of the action
        /// </summary>
        public int AssociatedId { get; }

        /// <summary>
        /// Supplemental results
        /// </summary>
        public ActionResultCollection Results { get; }

        /// <summary>
        /// A null results argument becomes an empty collection, so Results is never null.
        /// </summary>
        public ActionResultContext(bool success, bool final, int associatedId, string description, ActionResultCollection results = null)
        {
            Success = success;
            Final = final;
            AssociatedId = associatedId;
            Description = description;
            Results = results ?? new ActionResultCollection();
        }

        /// <summary>
        /// Converts the result to a failure by setting Success false and Final to true
        /// </summary>
        /// <param name="description">new description of the conversion reason</param>
        public void ConvertToFailure(string description = null)
        {
            // Passing no description clears the existing one to null rather than keeping it.
            Description = description;
            Success = false;
            Final = true;
        }
    }
}
