/*
 * Connects to a local named pipe as a client and keeps reconnecting on a long-running background
 * task until stopped. Start launches the loop. On each pass the loop gets a fresh stream from the
 * factory and hands it to the string reader/writer and the base class. It then waits for a server,
 * switches to message mode, raises ConnectedToServer and awaits StartReading. Send goes through
 * the base class and is accepted only once the loop has set the started flag. Stop cancels the
 * shared token, closes the current stream and waits for the loop's task to end.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using Dratavo.SurfBrowser.WindowsModern.Pipe;
using System.IO.Pipes;
using System.Runtime.CompilerServices;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Pipe
{
    internal sealed class NamedPipeClient : NamedPipeBase, INamedPipeClient
    {
        private const string ClassName = nameof(NamedPipeClient);
        /// <summary>
        /// Static, so every instance in the process shares this flag: one instance's Stop clears it
        /// for all, and Send on any instance passes its check once any loop has set it.
        /// </summary>
        private static bool isClientStarted;
        private readonly ITraceLogger traceLogger;
        /// <summary>
        /// Created once in the constructor and shared by the loop, ConnectAsync and StartReading;
        /// Stop cancels it and nothing resets it.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly INamedPipeClientFactory namedPipeClientFactory;
        private Task backgroundProcessTask;
        private INamedPipeClientStream clientStream;
        private readonly IPipeStreamString pipeStreamString;

        public NamedPipeClient(ITraceLogger traceLogger, INamedPipeClientFactory namedPipeClientFactory,
            IPipeStreamString pipeStreamString)
        {
            this.traceLogger = traceLogger ?? throw new ArgumentNullException(nameof(traceLogger));
            this.namedPipeClientFactory =
                namedPipeClientFactory ?? throw new ArgumentNullException(nameof(namedPipeClientFactory));
            this.pipeStreamString = pipeStreamString ??
                                          throw new ArgumentNullException(nameof(pipeStreamString));
            cancellationTokenSource = new CancellationTokenSource();
        }

        // Occurs when Surf agent connected to the pipe server successfully.
        public event EventHandler ConnectedToServer;

        // Occurs when Surf agent started in the client mode ...
        public event EventHandler ClientStarted;

        #region public methods
        public void Start()
        {
            // Returns at once. The flag is set only when the worker thread begins, so a Send
            // issued immediately after Start can still see it unset and throw.
            backgroundProcessTask = ClientBackgroundProcess();
        }

        /// <summary>
        /// Send message to pipe.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public async Task Send(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentException(nameof(message));
            }

            if (!isClientStarted)
            {
                throw new ArgumentException("NamedPipe client not started yet. please start the client first.");
            }
            // The message is logged only after the base send completes, so a send that throws
            // leaves no log line.
            await base.Send(message);
            traceLogger.Info($"{ClassName} Sending Message to Surf:{message}");
        }

        public void Stop()
        {
            isClientStarted = false;
            // Clearing the flag and cancelling keep the loop from starting another connection
            // attempt and cancel a pending ConnectAsync, before the stream is closed and the task
            // awaited.
            cancellationTokenSource?.Cancel();
            Dispose();
            try
            {
                // A loop that ended through cancellation or an exception surfaces here as an
                // AggregateException, which is logged instead of rethrown.
                backgroundProcessTask?.Wait();
            }
            catch (AggregateException ex)
            {
                traceLogger.Info($"{ClassName} Surf client worker ended: {ex.Flatten().InnerException?.Message}");
            }
            backgroundProcessTask?.Dispose();
        }
        #endregion

        #region private methods
        public override void Dispose()
        {
            // clientStream is assigned only inside the loop. Before the first iteration it is
            // still null.
            if (clientStream?.IsConnected == true)
            {
                clientStream.Close();
            }

            clientStream?.Dispose();
        }

        // Main logic goes in here
        private Task ClientBackgroundProcess()
        {
            // StartNew with an async lambda returns the outer Task, which completes at the first
            // await. Unwrap returns the inner task, so waiting on backgroundProcessTask waits for
            // the loop itself and observes its exceptions.
            return Task.Factory.StartNew(async () =>
             {
                 isClientStarted = true;
                 traceLogger.Info($"{ClassName} Surf client worker started");
                 OnClientStarted();

                 // Each pass is one connection. When StartReading returns, the loop builds a new
                 // stream and connects again, until the flag is cleared or the token cancelled.
                 while (isClientStarted && !cancellationTokenSource.Token.IsCancellationRequested)
                 {
                     cancellationTokenSource.Token.ThrowIfCancellationRequested();
                     clientStream = namedPipeClientFactory.CreatePipeStream();

                     // The reader/writer is rebound to the new stream before the base class is
                     // initialized with it, so both work on the current connection.
                     pipeStreamString.Initialize(clientStream.PipeStream());
                     Initialize(pipeStreamString);

                     traceLogger.Info($"{ClassName} Surf Connecting... with Win Agent");
                     // Waits with no timeout until a server accepts or the token is cancelled;
                     // cancellation throws and ends the loop's task.
                     await clientStream.ConnectAsync(cancellationTokenSource.Token);
                     // Set only after connecting, because a pipe's read mode can't be changed
                     // before the pipe is connected.
                     clientStream.ReadMode = PipeTransmissionMode.Message;
                     OnConnectedToServer();
                    
                     // Start reading until there is no connection...
                     await StartReading(cancellationTokenSource.Token);
                 }
             }, cancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();
             
        }

        private void OnConnectedToServer()
        {
            traceLogger.Info($"{ClassName} Surf Connected with Win Agent");
            // Raised on the worker thread that runs the loop, not on the thread that called Start.
            ConnectedToServer?.Invoke(this, EventArgs.Empty);
        }

        private void OnClientStarted()
        {
            ClientStarted?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
