/*
 * Hosts one protocol engine as an IHostedService. Subclasses supply a message handler and a
 * transaction-engine connection, and the runner wires them to each other, initializes and starts
 * them when the host starts, and closes them when it stops. The start work runs synchronously
 * inside StartAsync, and errors from starting or stopping are logged and rethrown.
 */
using System.Reflection;
using Microsoft.Extensions.Hosting;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;

namespace Dratavo.IoT.Protocols.Stacks.Base
{
    public abstract class BaseEngineRunner : IHostedService
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType!);

        protected abstract IMessageHandler CreateMessageHandler();
        protected abstract IConnection CreateTEConnection();

        protected IMessageHandler MessageHandler { get; private set; }
        protected IConnection TEConnection { get; private set; }

        public virtual async Task StartAsync(CancellationToken cancellationToken)
        {
            Log.Debug($"{nameof(BaseEngineRunner)} -- {nameof(StartAsync)}");
            Run();
        }

        public virtual async Task StopAsync(CancellationToken cancellationToken)
        {
            Stop();
        }

        public virtual void Run()
        {
            try
            {
                LogLevelUpdater.UpdateLocalLogLevelsToDebug();
                Log.Info("Creating and starting connection handlers");
                CreateConnectionHandlers();

                StartConnectionHandlers();
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(BaseEngineRunner)} {nameof(Run)}: {ex.Message}");
                throw;
            }
        }

        public virtual void Stop()
        {
            try
            {
                Log.Info("Protocol stack shutdown. Closing handlers");
                // Both members are set only by CreateConnectionHandlers, so Stop needs Run to have
                // created them first. The connection is closed before the handler.
                TEConnection.Close();
                MessageHandler.Close();
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(BaseEngineRunner)} {nameof(Stop)}: {ex.Message}");
                throw;
            }
        }

        protected virtual void CreateConnectionHandlers()
        {
            TEConnection = CreateTEConnection();
            MessageHandler = CreateMessageHandler();

            // The wiring goes both ways: the handler listens to the connection, and the handler is
            // given the connection under the TransactionEngine type.
            TEConnection.AddListener(MessageHandler);
            MessageHandler.AddConnection(TEConnection, ConnectionType.TransactionEngine);
        }

        protected virtual void StartConnectionHandlers()
        {
            // Both objects are initialized before either is started, and the handler goes first in
            // each pair of calls.
            MessageHandler.Init();
            TEConnection.Init();

            MessageHandler.Start();
            TEConnection.Start();
        }
    }
}
