/*
 * Relays a parsed client request to the upstream server over asynchronous sockets and carries the
 * reply back to the client. ProcessRequest writes the request header, and any body, into
 * state.clientEvent and sends it on state.serverSocket. While a body is still arriving,
 * ReadFromClient and SendToServer alternate, receiving from the client socket and forwarding to
 * the server until headerLength plus contentLength bytes have gone out. Replies are read into
 * state.serverEvent and examined by SendToClient, which keeps a 401 authentication exchange going,
 * hands Content-Length responses to TunnelHelper, or forwards the data and chains to
 * ConnectHandler, or to disposal for a 204. All callbacks share the per-connection StateObject,
 * and socket waits are paired with a one-shot timer whose OnTimer callback disposes the state once
 * lastActive is older than WaitTime.
 */
using Dratavo.Diagnostics;
using Dratavo.ERG.Common;
using Dratavo.ERG.Infrastructure;
using Dratavo.ERG.Server.Configuration;
using Dratavo.ERG.Server.Utils;
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Dratavo.ERG.Server.RequestHandlers
{
    using Server = global::Dratavo.ERG.Server;

    /// <summary>
    /// Processes request from the client
    /// </summary>
    public class CoreHandler : IRequestHandler, IDisposable
    {
        #region Private Members

        /// <summary>
        /// Holds only the most recently created one-shot timer. Each callback that arms a timeout
        /// assigns a new Timer here, and Dispose and OnTimer act on whichever instance is current.
        /// </summary>
        private Timer timer;
        private IProgramTrace logger;
        /// <summary>
        /// Supplies the Decryption, Encryption and BufferSize settings that decide whether traffic
        /// is transformed and how decrypted chunks are buffered.
        /// </summary>
        private ConfigurationReader config;

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// Initialise an instance of CoreHandler
        /// </summary>
        /// <param name="logger">Trace logger</param>
        /// <param name="config">Configuration</param>
        public CoreHandler(IProgramTrace logger, ConfigurationReader config)
        {
            this.logger = logger;
            this.config = config;
        }

        #endregion Constructor

        #region IRequestHandler Members

        /// <summary>
        /// Send request to client
        /// </summary>
        /// <param name="stateObj">State object</param>
        public void ProcessRequest(object stateObj)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger);
                // The state object is the per-connection context. A failed cast throws here and
                // lands in the outer catch, which can only log because no state is available to
                // dispose.
                Server.Server.StateObject state = (Server.Server.StateObject)stateObj;
                LogHelper.LogVerboseInfo(true, logger, state);
                try
                {
                    // count is the byte length of the serialized header. The header goes at offset
                    // 0 so that a body, if any, can follow at offset count.
                    int count = state.browserRequest.RequestHeader.ToBytes().Length;
                    Array.Clear(state.clientEvent.Buffer, 0, state.clientEvent.Buffer.Length);
                    Buffer.BlockCopy(state.browserRequest.RequestHeader.ToBytes(), 0, state.clientEvent.Buffer, 0, count);
                    // SetBuffer narrows the send window to exactly the header bytes, so nothing
                    // left in the buffer past them is sent.
                    state.clientEvent.SetBuffer(0, count);

                    // With a body, the header and the ASCII-encoded Content are sent as one
                    // window. For example, a 200-byte header and a 50-byte body give a 250-byte
                    // send. The body must fit in the rest of the buffer, or BlockCopy throws and
                    // the catch below disposes the state.
                    if (state.contentLength > 0)
                    {
                        Buffer.BlockCopy(Encoding.ASCII.GetBytes(state.browserRequest.Content), 0, state.clientEvent.Buffer, count, Encoding.ASCII.GetBytes(state.browserRequest.Content).Length);
                        state.clientEvent.SetBuffer(0, count + Encoding.ASCII.GetBytes(state.browserRequest.Content).Length);
                        // ReadFromClient runs when this send completes and decides whether more
                        // body bytes must still be pulled from the client.
                        state.serverSocket.SendAsync(state.clientEvent,
                            new EventHandler<SocketAsyncEventArgs>(ReadFromClient), state, false);
                        // The server receive is issued immediately, not after the body has been
                        // fully forwarded, so SendToClient handles the response whenever it
                        // arrives.
                        state.serverSocket.ReceiveAsync(state.serverEvent,
                            new EventHandler<SocketAsyncEventArgs>(SendToClient), state, false);
                    }
                    else
                    {
                        // Without a body there is nothing more to read from the client, so
                        // FromServer only has to start waiting for the response.
                        state.serverSocket.SendAsync(state.clientEvent,
                           new EventHandler<SocketAsyncEventArgs>(FromServer), state, false);
                    }
                    LogHelper.LogVerboseInfo(false, logger, state);
                }
                catch (Exception exp)
                {
                    try
                    {
                        logger.Write(TraceLevel.Exception, string.Empty, string.Format(Constants.CLIENTINFO_FOR_LOGGING, state.DeviceID, state.RequestID) + exp.GetMessageForException());
                    }
                    catch { }
                    // Any failure while building or sending the request ends the connection by
                    // disposing its state. Logging errors are swallowed just above so that
                    // disposal still happens.
                    state.Dispose();
                }

            }
            catch (Exception ex)
            {
                logger.Write(TraceLevel.Exception, string.Empty, ex.GetMessageForException());
            }
            LogHelper.LogVerboseInfo(false, logger);
        }

        #region Callback for sockets

        /// <summary>
        /// Callback that reads chunked data from client
        /// </summary>
        /// <param name="sender">Socket that sent the request</param>
        /// <param name="args">Async state object for the socket</param>
        public void ReadFromClient(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger);
                Server.Server.StateObject state = (Server.Server.StateObject)args.UserToken;
                LogHelper.LogVerboseInfo(true, logger, state);
                try
                {
                    int bytesReceived = args.BytesTransferred;
                    // TotalBytesSent accumulates the bytes that have reached the server across the
                    // whole request, header included.
                    state.TotalBytesSent += bytesReceived;
                    // More bytes are expected while the total sent is below headerLength +
                    // contentLength. For example, a 300-byte header and 5000-byte content with
                    // 4396 bytes sent means another client receive. Once the total is reached
                    // nothing is started here, and the receive already issued in ProcessRequest
                    // carries the response.
                    if ((state.headerLength + state.contentLength) > state.TotalBytesSent)
                    {
                        state.clientSocket.ReceiveAsync(state.clientEvent,
                        new EventHandler<SocketAsyncEventArgs>(SendToServer), state, true);
                        // The timer is one-shot (period Timeout.Infinite) and fires after WaitTime
                        // milliseconds. OnTimer then checks lastActive and either ends the
                        // connection or re-arms.
                        timer = new System.Threading.Timer(OnTimer, state, state.WaitTime, Timeout.Infinite);
                    }
                    LogHelper.LogVerboseInfo(false, logger, state);
                }
                catch (Exception exp)
                {
                    try
                    {
                        logger.Write(TraceLevel.Exception, string.Empty, string.Format(Constants.CLIENTINFO_FOR_LOGGING, state.DeviceID, state.RequestID) + exp.GetMessageForException());
                    }
                    catch { }
                    state.Dispose();
                }

            }
            catch (Exception ex)
            {
                logger.Write(TraceLevel.Exception, string.Empty, ex.GetMessageForException());
            }
            LogHelper.LogVerboseInfo(false, logger);
        }

        /// <summary>
        /// Callback that sends chunked data to server
        /// </summary>
        /// <param name="sender">Socket that sent the request</param>
        /// <param name="args">Async state object for the socket</param>
        public void SendToServer(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger);
                Server.Server.StateObject state = (Server.Server.StateObject)args.UserToken;
                LogHelper.LogVerboseInfo(true, logger, state);
                try
                {
                    int bytesTransferred = args.BytesTransferred;
                    byte[] buffer = args.Buffer;
                    // A zero-byte receive means the client sent nothing more. No send is issued,
                    // so the upload loop stops here.
                    if (bytesTransferred > 0)
                    {
                        // Refreshing lastActive keeps a pending OnTimer from treating an active
                        // upload as idle.
                        state.lastActive = DateTime.Now;
                        if (config.Decryption)
                        {
                            int count = bytesTransferred;
                            // Decrypt returns a new array and reports the plain length through
                            // count, which replaces bytesTransferred for the rest of this method.
                            buffer = ERGCryptography.Decrypt(args.Buffer, state.IPRijndael, bytesTransferred, out count, state);
                            bytesTransferred = count;
                            // When the decrypted length exceeds BufferSize, the event args are
                            // switched to the decrypted array itself. Otherwise the plain bytes
                            // are copied into the current buffer after it has been zeroed.
                            if (count > config.BufferSize)
                            {
                                state.clientEvent.SetBuffer(buffer, 0, bytesTransferred);
                            }
                            else
                            {
                                Array.Clear(state.clientEvent.Buffer, 0, state.clientEvent.Buffer.Length);
                                Buffer.BlockCopy(buffer, 0, state.clientEvent.Buffer, 0, bytesTransferred);
                            }
                        }
                        // The receive in ReadFromClient used clientEvent, so without decryption
                        // the bytes are forwarded from its buffer with the window set to the
                        // received length.
                        state.clientEvent.SetBuffer(0, bytesTransferred);
                        // Completion returns to ReadFromClient, which adds these bytes to
                        // TotalBytesSent and decides whether to loop again.
                        state.serverSocket.SendAsync(state.clientEvent,
                            new EventHandler<SocketAsyncEventArgs>(ReadFromClient), state, false);
                    }
                    LogHelper.LogVerboseInfo(false, logger, state);
                }
                catch (Exception exp)
                {
                    try
                    {
                        logger.Write(TraceLevel.Exception, string.Empty, string.Format(Constants.CLIENTINFO_FOR_LOGGING, state.DeviceID, state.RequestID) + exp.GetMessageForException());
                    }
                    catch { }
                    state.Dispose();
                }
            }
            catch (Exception ex)
            {
                logger.Write(TraceLevel.Exception, string.Empty, ex.GetMessageForException());
            }
            LogHelper.LogVerboseInfo(false, logger);
        }

        /// <summary>
        /// Callback that receives response from server
        /// </summary>
        /// <param name="sender">Socket that sent the request</param>
        /// <param name="args">Async state object for the socket</param>
        public void FromServer(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger);
                Server.Server.StateObject state = (Server.Server.StateObject)args.UserToken;
                LogHelper.LogVerboseInfo(true, logger, state);
                try
                {
                    // The request has been sent in full, so the connection now only waits for the
                    // server's reply.
                    state.serverSocket.ReceiveAsync(state.serverEvent, new EventHandler<SocketAsyncEventArgs>(SendToClient), state, false);
                    // This replaces the reference in the shared timer field with a new one-shot
                    // timer guarding the wait.
                    timer = new System.Threading.Timer(OnTimer, state, state.WaitTime, Timeout.Infinite);
                }
                catch (Exception exp)
                {
                    try
                    {
                        logger.Write(TraceLevel.Exception, string.Empty, string.Format(Constants.CLIENTINFO_FOR_LOGGING, state.DeviceID, state.RequestID) + exp.GetMessageForException());
                    }
                    catch { }
                    state.Dispose();
                }
                LogHelper.LogVerboseInfo(false, logger, state);
            }
            catch (Exception ex)
            {
                logger.Write(TraceLevel.Exception, string.Empty, ex.GetMessageForException());
                LogHelper.LogVerboseInfo(false, logger);
            }
        }

        /// <summary>
        /// Callback that sends response to client
        /// </summary>
        /// <param name="sender">Socket that sent the request</param>
        /// <param name="args">Async state object for the socket</param>
        public void SendToClient(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger);
                Server.Server.StateObject state = (Server.Server.StateObject)args.UserToken;
                LogHelper.LogVerboseInfo(true, logger, state);
                try
                {
                    // A missing state or server socket skips all processing, and no further
                    // receive or send is issued from here.
                    if (state != null && state.serverSocket != null)
                    {
                        state.lastActive = DateTime.Now;
                        int bytesTransferred = args.BytesTransferred;
                        int count = bytesTransferred;
                        byte[] buffer = args.Buffer;
                        // The chunk is decoded as ASCII only to inspect the status line and
                        // headers. The bytes forwarded to the client come from the buffer, not
                        // from this string.
                        string responseHeader = Encoding.ASCII.GetString(args.Buffer, 0, bytesTransferred);
                        logger.Write(TraceLevel.Verbose, "", state.RequestID + ":" + responseHeader);
                        // this is for ProxyClient to know that there is response received and client (here ProxyServer) is processing it so wait before
                        // cleaning up.
                        state.isResponseReceived = true;
                        state.isNewRequestReceived = false;
                        if (bytesTransferred > 0)
                        {
                            state.lastActive = DateTime.Now;

                            // index is the position of the blank line that ends the headers. It is
                            // -1 when the headers are not complete in this chunk; then no
                            // Content-Length is looked for and the data is forwarded by the final
                            // else branch.
                            int index = responseHeader.IndexOf("\r\n\r\n");
                            int contentLength = 0;
                            int contentLenIndex = -1;

                            // get the content-length value after parsing the header
                            if (index > -1)
                            {
                                // The search is lower-cased and limited to the header block, so a
                                // body containing the same text is ignored.
                                contentLenIndex = responseHeader.Substring(0, index).ToLower().IndexOf("content-length:");
                            }
                            if (contentLenIndex > -1)
                            {
                                // The value starts 15 characters after the match, the length of
                                // "content-length:", and runs to the next CRLF. For example,
                                // "Content-Length: 42\r\n" yields " 42", which int.TryParse
                                // accepts, leading space included, as 42. A value that does not
                                // parse leaves contentLength at 0.
                                int.TryParse(responseHeader.Substring(contentLenIndex + 15, (responseHeader.IndexOf("\r\n", contentLenIndex) - (contentLenIndex + 15))), out contentLength);
                            }
                            // Once a 401 has been seen, windowsAuthCase stays set on the state, so
                            // later responses on the connection take this path even without a 401
                            // of their own.
                            if ((state.windowsAuthCase || (index > -1 && responseHeader.Substring(0, index).Contains("401 Unauthorized"))))
                            {
                                if (config.Encryption)
                                {
                                    buffer = ERGCryptography.Encrypt(args.Buffer, state.IPRijndael, bytesTransferred, out count);
                                    bytesTransferred = count;

                                }
                                state.windowsAuthCase = true;
                                // The whole array is copied into serverEvent's buffer, but the
                                // send window is bytesTransferred, which after encryption is the
                                // encrypted length.
                                Buffer.BlockCopy(buffer, 0, state.serverEvent.Buffer, 0, buffer.Length);
                                state.serverEvent.SetBuffer(0, bytesTransferred);
                                bool handshakeDone = false;
                                // The reply counts as complete when it has no body, or when the
                                // chunk holds the headers, the 4-byte blank line and the whole
                                // body. For example, index 120 and Content-Length 341 need at
                                // least 465 bytes.
                                if ((contentLength == 0 || (args.BytesTransferred) >= (index) + contentLength + 4))
                                {
                                    handshakeDone = true;
                                }
                                // A complete 401 is sent without a completion callback, and
                                // nothing more is read from the server. Anything else, including a
                                // 401 whose body has not fully arrived, chains to
                                // BeginReciveFromServer to keep reading.
                                if (!(responseHeader).Contains("401 Unauthorized") || !handshakeDone)
                                {
                                    state.clientSocket.SendAsync(state.serverEvent,
                                    new EventHandler<SocketAsyncEventArgs>(BeginReciveFromServer), state, true);
                                }
                                else
                                {
                                    state.clientSocket.SendAsync(state.serverEvent,
                                    null, state, true);

                                }
                                // In both cases the next request from the client is received at
                                // once through ProxyServer.ReceiveHeaderCallback, on the same
                                // state and the same clientEvent.
                                state.clientSocket.ReceiveAsync(state.clientEvent, new EventHandler<SocketAsyncEventArgs>(new ProxyServer(logger).ReceiveHeaderCallback), state, true);
                                timer = new System.Threading.Timer(OnTimer, state, state.WaitTime, Timeout.Infinite);
                            }
                            else if (contentLenIndex > -1)
                            {
                                // With a known Content-Length, the rest of the body is counted and
                                // relayed by TunnelHelper, starting from the bytes already in this
                                // chunk.
                                state.TotalBytesToBeReceivedFromServer = contentLength;
                                state.TotalBytesReceived = bytesTransferred;
                                TunnelHelper.GetInstance().TunnelData(state, false, count);
                            }
                            else
                            {
                                // Responses without a usable Content-Length, including those whose
                                // headers were not complete in this chunk, are forwarded as they
                                // arrive.
                                if (config.Encryption)
                                {
                                    buffer = ERGCryptography.Encrypt(args.Buffer, state.IPRijndael, bytesTransferred, out count);
                                }
                                Buffer.BlockCopy(buffer, 0, state.serverEvent.Buffer, 0, buffer.Length);
                                state.serverEvent.SetBuffer(0, count);
                                // A 204 carries no body, so after the send EndSendToClient
                                // disposes the state. Other responses continue through
                                // ConnectHandler.TunnelDataHTTP.
                                if (responseHeader.StartsWith("HTTP/1.1 204") || responseHeader.StartsWith("HTTP/1.0 204"))
                                {
                                    state.clientSocket.SendAsync(state.serverEvent, new EventHandler<SocketAsyncEventArgs>(EndSendToClient), state, true);
                                }
                                else
                                {
                                    state.clientSocket.SendAsync(state.serverEvent, new EventHandler<SocketAsyncEventArgs>(new ConnectHandler(logger).TunnelDataHTTP), state, true);
                                }
                            }
                        }

                    }
                    LogHelper.LogVerboseInfo(false, logger, state);
                }
                catch (Exception exp)
                {
                    try
                    {
                        logger.Write(TraceLevel.Exception, string.Empty, string.Format(Constants.CLIENTINFO_FOR_LOGGING, state.DeviceID, state.RequestID) + exp.GetMessageForException());
                    }
                    catch { }
                    state.Dispose();
                }
            }

            catch (Exception ex)
            {
                logger.Write(TraceLevel.Exception, string.Empty, ex.GetMessageForException());
                LogHelper.LogVerboseInfo(false, logger);
            }
        }

        /// <summary>
        /// Callback that closes any unwanted connection with server
        /// </summary>
        /// <param name="sender">Socket that sent the request</param>
        /// <param name="args">Async state object for the socket</param>
        public void EndSendToClient(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger);
                Server.Server.StateObject state = (Server.Server.StateObject)args.UserToken;
                LogHelper.LogVerboseInfo(true, logger, state);
                try
                {
                    // Completion of the final send ends the connection. For 204 responses,
                    // disposing the state here is the only cleanup.
                    state.Dispose();
                    state = null;
                }
                catch (Exception exp)
                {
                    try
                    {
                        logger.Write(TraceLevel.Exception, string.Empty, string.Format(Constants.CLIENTINFO_FOR_LOGGING, state.DeviceID, state.RequestID) + exp.GetMessageForException());
                    }
                    catch { }
                    state.Dispose();
                }
                LogHelper.LogVerboseInfo(false, logger, state);
            }
            catch (Exception ex)
            {
                logger.Write(TraceLevel.Exception, string.Empty, ex.GetMessageForException());
                LogHelper.LogVerboseInfo(false, logger);
            }
        }

        /// <summary>
        /// Callback that reads data from server and sends it to client
        /// </summary>
        /// <param name="sender">Socket that sent the request</param>
        /// <param name="args">Async state object for the socket</param>
        public void BeginReciveFromServer(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger);
                Server.Server.StateObject state = (Server.Server.StateObject)args.UserToken;
                LogHelper.LogVerboseInfo(true, logger, state);
                try
                {
                    // This runs after part of an authentication exchange has been delivered to the
                    // client. It reads the next server chunk back into SendToClient, where
                    // windowsAuthCase keeps it on the authentication path.
                    state.serverSocket.ReceiveAsync(state.serverEvent, new EventHandler<SocketAsyncEventArgs>(SendToClient), state, false);
                    timer = new System.Threading.Timer(OnTimer, state, state.WaitTime, Timeout.Infinite);
                }
                catch (Exception exp)
                {
                    try
                    {
                        logger.Write(TraceLevel.Exception, string.Empty, string.Format(Constants.CLIENTINFO_FOR_LOGGING, state.DeviceID, state.RequestID) + exp.GetMessageForException());
                    }
                    catch { }
                    state.Dispose();
                }
                LogHelper.LogVerboseInfo(false, logger, state);
            }
            catch (Exception ex)
            {
                logger.Write(TraceLevel.Exception, string.Empty, ex.GetMessageForException());
            }
            LogHelper.LogVerboseInfo(false, logger);
        }

        #endregion Callback for sockets

        #endregion IRequestHandler Members

        #region IDisposable Members

        /// <summary>
        /// Dispose all managed resources
        /// </summary>
        public void Dispose()
        {
            try
            {
                Dispose(true);
                GC.SuppressFinalize(true);
            }
            catch { }
        }

        #endregion IDisposable Members

        /// <summary>
        /// Dispose all managed resources
        /// </summary>
        /// <param name="disposing">indicate whether managed resources are to be disposed</param>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                // Only the timer the field currently references is disposed. Sockets and state are
                // not touched here.
                if (timer != null)
                    timer.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Call back for resources, when time expires, close all the resources
        /// </summary>
        /// <param name="obj">State object of socket</param>
        private void OnTimer(object obj)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger);
                Server.Server.StateObject state = (Server.Server.StateObject)obj;
                LogHelper.LogVerboseInfo(true, logger, state);
                // Idle time is measured from lastActive, which the data callbacks refresh. For
                // example, with WaitTime 30000, activity 12 seconds ago re-arms the timer, while
                // 31 seconds idle ends the connection.
                if ((DateTime.Now - state.lastActive).TotalMilliseconds > state.WaitTime)
                {
                    timer.Dispose();
                    // The disposed flag avoids logging and disposing again when a callback has
                    // already closed the connection.
                    if (!state.disposed)
                    {
                        try
                        {
                            logger.Write(TraceLevel.Exception, string.Empty, string.Format(Constants.TimeOutError, state.RequestID, state.browserRequest.RequestHeader.firstLine));
                        }
                        catch { }
                        state.Dispose();
                    }

                }
                else
                {
                    // Re-arming uses the full WaitTime rather than the time remaining. An idle
                    // connection can therefore stay open for up to nearly twice WaitTime after its
                    // last activity.
                    timer = new System.Threading.Timer(OnTimer, state, state.WaitTime, Timeout.Infinite);
                }
                LogHelper.LogVerboseInfo(false, logger, state);
            }
            catch { }
            // Exceptions above, including a failed cast, are swallowed, so the timer callback
            // never propagates an error.
            LogHelper.LogVerboseInfo(false, logger);
        }
    }
}
