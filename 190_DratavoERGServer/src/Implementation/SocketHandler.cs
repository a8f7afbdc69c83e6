/*
 * Wraps one Socket so that connect, accept, receive and send calls report failures to the trace
 * log instead of throwing. Each asynchronous call stores its completion callback on the caller's
 * StateObject and passes that object as the event args' UserToken, so the completion handler can
 * find the connection state again. One StateObject holds separate client-side and server-side
 * callbacks and busy flags, chosen by the isClient argument. On other errors the state object is
 * disposed and a message built from it is logged; ObjectDisposedException is ignored silently.
 */
using Dratavo.Diagnostics;
using Dratavo.ERG.Infrastructure;
using Dratavo.ERG.Server.Configuration;
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Dratavo.ERG.Common;
using Dratavo.ERG.Server.Server;

namespace Dratavo.ERG.Server.Implementation
{
    public class SocketHandler : ISocketHandler
    {
        private IProgramTrace logger;

        private ConfigurationReader config;

        #region Constructor

        public SocketHandler(AddressFamily family, SocketType type, ProtocolType protocol, IProgramTrace logger)
        {
            Socket = new Socket(family, type, protocol);
            this.logger = logger;
            // Both constructors read the shared configuration here; ReceiveAsync takes its timeout
            // and buffer size from it.
            config = ConfigurationReader.GetInstance();
        }

        public SocketHandler(Socket socket, IProgramTrace logger)
        {
            Socket = socket;
            this.logger = logger;
            config = ConfigurationReader.GetInstance();
        }

        #endregion

        #region ISocketHandler Members

        #region Public properties

        /// <summary>
        /// Dispose sets this to null, after which Connected reports false.
        /// </summary>
        public Socket Socket
        {
            get;
            set;
        }

        public bool Connected
        {
            get { return Socket != null && Socket.Connected; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Starts a receive only if no receive is already marked in progress for the chosen side.
        /// The flag is set here and this class never clears it. The result follows
        /// Socket.ReceiveAsync: true means the callback runs later. False means one of several
        /// things: the receive completed at once, the side was busy, the socket was null, or an
        /// error occurred.
        /// </summary>
        public bool ReceiveAsync(SocketAsyncEventArgs e, EventHandler<SocketAsyncEventArgs> callback, object state, bool isClient)
        {
            try
            {
                try
                {

                    var stateObject = (StateObject)state;
                    if (Socket != null)
                    {
                        // && binds tighter than ||, so this reads as "client side not busy" when
                        // isClient is true and "server side not busy" otherwise.
                        if (!stateObject.isClientEventInProgress && isClient || !stateObject.isServerEventInProgress && !isClient)
                        {
                            Socket.ReceiveTimeout = config.RequestTimeout;
                            if (isClient)
                            {
                                stateObject.ClientProcessReceive = callback;
                                stateObject.isClientEventInProgress = true;
                            }
                            else
                            {
                                stateObject.ServerProcessReceive = callback;
                                stateObject.isServerEventInProgress = true;
                            }
                            // Resets the offset to 0 and the count to BufferSize on the buffer the
                            // args already hold, so that buffer must be at least BufferSize bytes
                            // long.
                            e.SetBuffer(0, config.BufferSize);
                            e.UserToken = stateObject;
                            return Socket.ReceiveAsync(e);
                        }
                    }
                }
                catch (ObjectDisposedException)
                { }

                catch (Exception exception)
                {
                    ((StateObject)state).Dispose();
                    // The state object is disposed before the message is built. If its request
                    // details can no longer be read, PrepareSocketErrorMessage falls back to the
                    // shorter message.
                    logger.Write(TraceLevel.Error, "", PrepareSocketErrorMessage(Socket, exception, state));
                }
            }
            catch
            { }
            // The outer try swallows anything thrown while disposing or logging in the inner
            // handlers, so every failure path ends here with false.
            return false;
        }

        /// <summary>
        /// Unlike ReceiveAsync there is no busy check. The caller must already have placed the
        /// outgoing data in the args' buffer.
        /// </summary>
        public bool SendAsync(SocketAsyncEventArgs e, EventHandler<SocketAsyncEventArgs> callback, object state, bool isClient)
        {
            try
            {
                try
                {

                    if (isClient)
                    {
                        ((StateObject)state).ClientProcessSend = callback;
                    }
                    else
                    {
                        ((StateObject)state).ServerProcessSend = callback;
                    }
                    e.UserToken = state;
                    return Socket.SendAsync(e);
                }
                catch (ObjectDisposedException)
                { }
                catch (Exception exception)
                {
                    ((StateObject)state).Dispose();
                    logger.Write(TraceLevel.Error, "", PrepareSocketErrorMessage(Socket, exception, state));
                }
            }
            catch
            { }
            return false;
        }

        /// <summary>
        /// Close is followed by Dispose, which nulls Socket, so a second call does nothing.
        /// </summary>
        public void Close()
        {
            try
            {
                if (Socket != null)
                {
                    Socket.Close();
                    Dispose();
                }
            }
            catch (ObjectDisposedException)
            { }
            catch (Exception exception)
            {
                logger.Write(TraceLevel.Error, "", PrepareSocketErrorMessage(Socket, exception, null));
            }
        }

        /// <summary>
        /// This is the only method here that rethrows. A SocketException, such as an address
        /// already in use, is logged and passed to the caller; other exceptions are only logged.
        /// </summary>
        public void Bind(IPAddress address, int port)
        {
            try
            {
                Socket.Bind(new IPEndPoint(address, port));
            }
            catch (ObjectDisposedException)
            { }
            catch (SocketException exception)
            {
                logger.Write(TraceLevel.Error, "", PrepareSocketErrorMessage(Socket, exception, null));
                throw;
            }
            catch (Exception exception)
            {
                logger.Write(TraceLevel.Error, "", PrepareSocketErrorMessage(Socket, exception, null));
            }
        }

        public void Listen(int maxConnection)
        {
            try
            {
                Socket.Listen(maxConnection);
            }
            catch (ObjectDisposedException)
            { }
            catch (Exception exception)
            {
                logger.Write(TraceLevel.Error, "", PrepareSocketErrorMessage(Socket, exception, null));
            }
        }

        /// <summary>
        /// When Socket.AcceptAsync finishes synchronously it returns false and does not raise
        /// Completed. Queuing RaiseCompleted raises it on a thread-pool thread instead. The
        /// caller's Completed handler thus stays the single completion path and does not run on
        /// this call's stack.
        /// </summary>
        public void AcceptAsync(SocketAsyncEventArgs arg)
        {
            try
            {
                if (!Socket.AcceptAsync(arg))
                {
                    ThreadPool.QueueUserWorkItem(RaiseCompleted, arg);
                }
            }
            catch (ObjectDisposedException)
            { }
            catch (Exception exception)
            {
                logger.Write(TraceLevel.Error, "", PrepareSocketErrorMessage(Socket, exception, null));
            }
        }

        /// <summary>
        /// False means either that the condition was not met within the wait, given in
        /// microseconds, or that the socket could not be used.
        /// </summary>
        public bool Poll(int waitTimeinMicroSec, SelectMode mode)
        {
            try
            {
                return Socket.Poll(waitTimeinMicroSec, mode);
            }
            catch (ObjectDisposedException)
            { }
            catch (Exception exception)
            {
                logger.Write(TraceLevel.Error, "", PrepareSocketErrorMessage(Socket, exception, null));
            }
            return false;
        }

        /// <summary>
        /// Errors from disposing are swallowed; nulling Socket makes Connected false and a later
        /// Close a no-op.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (Socket != null)
                {
                    Socket.Dispose();
                    Socket = null;
                }
            }
            catch
            { }
        }

        #endregion
        #endregion

        #region Private methods

        /// <summary>
        /// With a state object, the text holds the client details, remote endpoint and request
        /// header, and the state object is disposed once that text is built. If reading any of
        /// those throws, or no state was given, the shorter endpoint-and-exception message is used.
        /// Any failure beyond that yields an empty string, so building the log text never throws.
        /// </summary>
        string PrepareSocketErrorMessage(Socket socket, Exception exception, object state)
        {
            try
            {
                string message = string.Empty;
                if (state != null)
                {
                    try
                    {
                        var requestState = (StateObject)state;
                        message += string.Format(Constants.CLIENTINFO_FOR_LOGGING, requestState.DeviceID, requestState.RequestID)
                                   + string.Format(Constants.ERROR_MESSAGE_FOR_SOCKET_BEGIN_OPRATION_FAILURE,
                                       socket.RemoteEndPoint, requestState.browserRequest.RequestHeader.ToString(),
                                       exception.Message, exception.StackTrace);
                        requestState.Dispose();
                    }
                    catch
                    {
                        message += string.Format(Constants.ERROR_MESSAGE_FOR_SOCKET_END_OPRATION_FAILURE,
                                                     socket.RemoteEndPoint, exception.Message,
                                                     exception.StackTrace);
                    }
                }
                else
                {
                    try
                    {
                        message += string.Format(Constants.ERROR_MESSAGE_FOR_SOCKET_END_OPRATION_FAILURE,
                                                     socket.RemoteEndPoint, exception.Message,
                                                     exception.StackTrace);
                    }
                    catch
                    { }
                }
                return message;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Calls the non-public SocketAsyncEventArgs.OnCompleted through reflection, which raises
        /// the Completed event of the args passed as state.
        /// </summary>
        private static void RaiseCompleted(object state)
        {
            var onCompleted = typeof(SocketAsyncEventArgs).GetMethod("OnCompleted", BindingFlags.Instance | BindingFlags.NonPublic);
            onCompleted.Invoke(state, new[] { state });
        }
        #endregion

        #region ISocketHandler Members

        /// <summary>
        /// Closed sockets are ignored; other errors are logged, not thrown.
        /// </summary>
        internal void Shutdown(SocketShutdown socketShutdown)
        {
            try
            {
                Socket.Shutdown(socketShutdown);
            }
            catch (ObjectDisposedException)
            { }
            catch (Exception exception)
            {
                logger.Write(TraceLevel.Error, "", PrepareSocketErrorMessage(Socket, exception, null));
            }
        }

        /// <summary>
        /// This method is used to connect to the server
        /// </summary>
        public bool ConnectAsync(SocketAsyncEventArgs args, IPAddress address, int port, EventHandler<SocketAsyncEventArgs> callback, object state)
        {
            try
            {
                try
                {
                    // A zero-length buffer means Socket.ConnectAsync sends no data along with the
                    // connect.
                    args.SetBuffer(0, 0);
                    args.RemoteEndPoint = new IPEndPoint(address, port);
                    ((StateObject)state).ServerProcessSend = callback;
                    args.UserToken = state;
                    // The connect completion is routed through the ServerProcessSend slot, the
                    // same slot SendAsync uses for server-side sends.
                    return Socket.ConnectAsync(args);
                }
                catch (ObjectDisposedException)
                { }
                catch (Exception exception)
                {
                    // Here the error is logged before the state object is disposed, so the message
                    // is built while the state is still intact.
                    logger.Write(TraceLevel.Error, "", PrepareSocketErrorMessage(Socket, exception, state));
                    ((StateObject)state).Dispose();
                }
            }
            catch
            { }
            return false;
        }
    }
    #endregion
}
