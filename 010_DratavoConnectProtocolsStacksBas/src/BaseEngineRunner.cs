using System.Reflection;
using Microsoft.Extensions.Hosting;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Stacks.Base;

/// <summary>
/// Base implementation of a runner, to be used by PA services
/// </summary>
public abstract class BaseEngineRunner : IHostedService
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodInfo.GetCurrentMethod()?.DeclaringType);

    protected IMessageHandler MessageHandler { get; private set; } = null!;
    protected IConnection TEConnection { get; private set; } = null!;
    protected IConnection? PSConnection { get; private set; }

    /// <summary>
    /// Method for building the message handler that serves all connections
    /// </summary>
    protected abstract IMessageHandler CreateMessageHandler();

    /// <summary>
    /// Method for building the TE connection. All PAs need one TE connection, with the same settings. Only the 'server' info is different
    /// </summary>
    protected abstract IConnection CreateTEConnection();

    /// <summary>
    /// Method for building the PS connection. Only some PAs require a relay for other PAs, so need one PS connection
    /// If this is implemented, the settings should be the same
    /// </summary>
    protected abstract bool TryCreatePsConnection(out IConnection? connection);

    public virtual async Task StartAsync(CancellationToken cancellationToken)
    {
        Log.Debug("BaseEngineRunner -- StartAsync");
        // RunAsync completes synchronously, so the host waits for all connections to be created
        // and started.
        await RunAsync();
    }

    public virtual async Task StopAsync(CancellationToken cancellationToken)
    {
        Stop();
    }

    public virtual Task RunAsync()
    {
        try
        {
            // Local log levels are raised to debug before any connection is built.
            LogLevelUpdater.UpdateLocalLogLevelsToDebug();

            Log.Info("Creating and starting connection handlers");
            CreateConnectionHandlers();
            StartConnectionHandlers();
        }
        catch (Exception e)
        {
            Log.Error("BaseEngineRunner Run: " + e.Message);
            // Rethrown so the host sees the startup failure.
            throw;
        }

        return Task.CompletedTask;
    }    

    public virtual void Stop()
    {
        try
        {
            Log.Info("Protocol stack shutdown. Closing handlers");
            // Throws if StartAsync never completed CreateConnectionHandlers, since TEConnection is
            // then null.
            TEConnection.Close();
            MessageHandler.Close();
            PSConnection?.Close();
        }
        catch (Exception e)
        {
            Log.Error("BaseEngineRunner Stop: " + e.Message);
            throw;
        }
    }

    protected virtual void CreateConnectionHandlers()
    {
        TEConnection = CreateTEConnection();
        MessageHandler = CreateMessageHandler();

        // Listener and registration are set before Init and Start so no message or connection loss
        // is missed.
        TEConnection.AddListener(MessageHandler); // Listener for received messages or lost connections
        MessageHandler.AddConnection(TEConnection, ConnectionType.TransactionEngine);

        // The print connection is optional; when TryCreatePsConnection returns false PSConnection
        // stays null and the later calls skip it.
        if (TryCreatePsConnection(out var psConnection))
        {
            PSConnection = psConnection;
            PSConnection!.AddListener(MessageHandler); // Listener for received messages or lost connections
            MessageHandler.AddConnection(PSConnection, ConnectionType.PrintServer);
        }
    }

    protected virtual void StartConnectionHandlers()
    {
        // All parts are initialised before any is started, handler first, so connections never
        // deliver to an uninitialised handler.
        MessageHandler.Init();
        TEConnection.Init();
        PSConnection?.Init();
        MessageHandler.Start();
        TEConnection.Start();
        PSConnection?.Start();
    }
}
