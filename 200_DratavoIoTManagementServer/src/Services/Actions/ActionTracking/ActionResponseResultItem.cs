using Dratavo.IoT.TransactionEngine.Communication;

namespace Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking
{
    /// <summary>
    /// ActionResultItem holder for queues protocol <see cref="ActionResponse"/> object
    /// </summary>
    public class ActionResponseResultItem : ActionResultItem
    {
        /// <summary>
        /// Wraps a protocol ActionResponse so that it can be stored in an ActionResultCollection
        /// under its own type.
        /// </summary>
        public ActionResponse ActionResponse { get; private set; }

        public ActionResponseResultItem(ActionResponse actionResponse) => ActionResponse = actionResponse;
    }
}
