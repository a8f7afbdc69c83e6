/*
 * Connections handler with no networking: each JSON message passed to ProcessMessageAsync is
 * written to the console and then handed to the callback given at construction, while Init, Start
 * and Close do nothing.
 */
namespace Dratavo.IoT.Protocols.Utilities.PACommon.Connections
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class TestConnection : IConnectionsHandler
    {
        private readonly Action<string> callback;
        private IConnectionsMessageHandler handler;

        public TestConnection(Action<string> callback)
        {
            this.callback = callback;
        }

        public void Close()
        {
        }

        public void Init()
        {
        }

        public bool UpdateConnectionsCollection(
            IEnumerable<ManagementServerInfo> endpoints)
        {
            // The endpoints are ignored, and success is always reported.
            return true;
        }

        public async Task ProcessMessageAsync(
            IConnectionInfo connection,
            string json)
        {
            await Console.Out.WriteLineAsync(json).ConfigureAwait(false);
            // This runs only after the console write finishes; a null callback would throw here,
            // since the constructor does not check it.
            callback.Invoke(json);
        }

        public void SetMsgHandler(IConnectionsMessageHandler handler)
        {
            this.handler = handler;
        }

        public void Start()
        {
        }
    }
}
