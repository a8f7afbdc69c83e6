/*
 * Specializes the server connection so that a change of the active connection reported by the
 * connections set is turned into an ActivePrintServerConnectionStatusChanged event for the
 * attached connection event handler.
 */
using CommCommon;

using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

using System.Threading.Tasks;

namespace Dratavo.Connect.Protocols.Stacks.Base.Communication
{
    public class PrintServerConnection : ServerConnection
    {
        public PrintServerConnection(ServerConnectionOptions options) : base(options)
        {
        }

        /// <summary>
        /// Runs on a pool task so the thread that raised the status change is not held up by the
        /// handler; the connection argument is not passed on.
        /// </summary>
        protected override void OnActiveConnectionStatusChanged(IConnectionInfo connection)
        {
            _ = Task.Run(async () =>
            {
                var connEvent = new ServerConnectionEvent
                {
                    EventType = ServerConnectionEventType.ActivePrintServerConnectionStatusChanged,
                };

                await connEventHandler.HandleMessageAsync(connEvent, this).ConfigureAwait(false);
            });
        }
    }
}
