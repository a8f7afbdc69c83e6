/*
 * Relays a client's CONNECT request as a raw two-way tunnel, either straight to the target or
 * through an upstream proxy, and also offers an HTTP variant that can encrypt data sent back to
 * the client. ProcessRequest either forwards the request to the upstream proxy, whose reply
 * FromServer reads and DoSSLHandshakeViaExternalProxy checks, or goes directly to DoSSLHandshake,
 * which sends the client a 200 line; OnOkSent then calls TunnelData. The tunnel is two independent
 * callback loops over one StateObject: clientEvent carries client-to-target bytes and serverEvent
 * carries target-to-client bytes. Completed receives update lastActive, and a one-shot timer armed
 * after relay steps disposes the state once it has been idle longer than WaitTime. Failures are
 * logged and mostly end in disposing the StateObject.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using Dratavo.Diagnostics;
using Dratavo.ERG.Server.Configuration;
using Dratavo.ERG.Infrastructure;
using Dratavo.ERG.Server.Server;
using Dratavo.ERG.Server.Utils;
using Dratavo.ERG.Common;
using System.Text;


namespace Dratavo.ERG.Server.RequestHandlers
{
    /// <summary>
    /// All per-connection data travels in the StateObject passed as state, UserToken or timer
    /// argument; the handler itself keeps only the logger, the configuration reader and the latest
    /// timer.
    /// </summary>
    public class ConnectHandler : IRequestHandler, IDisposable
    {
        /// <summary>
        /// Holds only the most recently created one-shot timer; every re-arm assigns a new Timer
        /// here, and OnTimer and Dispose act on whatever this field holds at that moment.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// Supplies IsExternalProxyEnabled, IsProxyAuthenticationEnabled and Encryption, which are
        /// read at each call rather than copied into fields.
        /// </summary>
        ConfigurationReader config = ConfigurationReader.GetInstance();
        private IProgramTrace logger;
        public ConnectHandler(IProgramTrace logger)
        {
            this.logger = logger;
        }
        /// <summary>
        /// Entry point; state must be a StateObject with a usable serverSocket, since a failed cast
        /// or a null member lands in the catch, which logs and disposes.
        /// </summary>
        public void ProcessRequest(object state)
        {
            try
            {
                StateObject state_client = (StateObject)state;
                if (config.IsExternalProxyEnabled)
                {
                    // With proxy authentication, the browser's request header is copied into
                    // clientEvent so it is what reaches the upstream proxy; a header longer than
                    // the buffer makes BlockCopy throw, and the catch disposes the state.
                    if (config.IsProxyAuthenticationEnabled)
                    {
                        int count = state_client.browserRequest.RequestHeader.ToBytes().Length;    // get length of browser's request header
                        // Clearing first leaves no stale bytes after the header, although
                        // SetBuffer below already limits the send to count bytes.
                        Array.Clear(state_client.clientEvent.Buffer, 0, state_client.clientEvent.Buffer.Length);    // reset the buffer for new data
                        Buffer.BlockCopy(state_client.browserRequest.RequestHeader.ToBytes(), 0, state_client.clientEvent.Buffer, 0, count);  // add new data to buffer
                        state_client.clientEvent.SetBuffer(0, count); // set buffer count
                    }
                    // Without authentication, clientEvent is sent with whatever buffer range it
                    // already holds; completion goes to FromServer.
                    state_client.serverSocket.SendAsync(state_client.clientEvent, FromServer, state_client,false);       // retrieve response from the proxy server on local computer in case of external proxy
                }
                else
                {
                    DoSSLHandshake(state_client);   // in case of direct communication between listener & target
                }
                LogHelper.LogVerboseInfo(true, logger, state_client);
            }
            catch (Exception ex)
            {
                // The cast is repeated in its own try because the failure may have been that cast;
                // every error here is swallowed so nothing escapes to the caller.
                try {
                    StateObject state_c = (StateObject)state;
                    logger.Write(TraceLevel.Error, String.Empty, String.Format(Constants.CLIENTINFO_FOR_LOGGING, state_c.DeviceID, state_c.RequestID) + ex.GetMessageForException());
                    state_c.Dispose();
                }
                catch { }
                LogHelper.LogVerboseInfo(false, logger, null);
            }
        }
        #region external proxy support
        /// <summary>
        /// Runs once the request has been sent to the upstream proxy and reads the proxy's reply
        /// into serverEvent for DoSSLHandshakeViaExternalProxy; if serverSocket is no longer
        /// connected, no further operation is started.
        /// </summary>
        public void FromServer(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                StateObject s_state = (StateObject)args.UserToken;
                if (s_state.serverSocket.Connected)
                {
                    s_state.lastActive = System.DateTime.Now;
                    s_state.serverSocket.ReceiveAsync(s_state.serverEvent, DoSSLHandshakeViaExternalProxy, s_state,false );
                    LogHelper.LogVerboseInfo(true, logger, s_state);
                }
            }
            catch (Exception ex)
            {
                try {
                    StateObject state_f = (StateObject)args.UserToken;
                    logger.Write(TraceLevel.Error, String.Empty, String.Format(Constants.CLIENTINFO_FOR_LOGGING, state_f.DeviceID, state_f.RequestID) + ex.GetMessageForException());
                    state_f.Dispose();
                }
                catch { }
                      LogHelper.LogVerboseInfo(false, logger, null);
            }
        }

        /// <summary>
        /// Decides whether the upstream proxy granted the tunnel; a rejected or unreadable reply
        /// logs the status line and disposes the state, otherwise the flow joins the direct path at
        /// DoSSLHandshake.
        /// </summary>
        private void DoSSLHandshakeViaExternalProxy(object sender, SocketAsyncEventArgs args)
        {
            StateObject state = (StateObject)args.UserToken;
            try
            {
                // Continues only when the upstream proxy's response carries a 2xx status.
                string statusLine = args.BytesTransferred > 0 ? Encoding.ASCII.GetString(args.Buffer, args.Offset, args.BytesTransferred).Split('\r', '\n')[0] : String.Empty;
                string[] parts = statusLine.Split(' ');
                // For "HTTP/1.1 200 Connection established" the parts are "HTTP/1.1" and "200", so
                // the check passes; "HTTP/1.1 407 Proxy Authentication Required" fails on the
                // leading '4', and an empty read yields a single empty part and fails the length
                // test.
                if (args.SocketError != SocketError.Success || parts.Length < 2 || !parts[0].StartsWith("HTTP/", StringComparison.Ordinal) || parts[1].Length != 3 || parts[1][0] != '2')
                {
                    try {
                        logger.Write(TraceLevel.Error, String.Empty, String.Format(Constants.CLIENTINFO_FOR_LOGGING, state.DeviceID, state.RequestID) + statusLine);
                    }
                    catch { }
                    state.Dispose();
                    return;
                }
            }
            catch
            {
                try { state.Dispose(); }
                catch { }
                return;
            }
            // Called outside the try, so any failure in the handshake is logged and handled by
            // DoSSLHandshake itself instead of being disposed silently here.
            DoSSLHandshake(state);
        }
        #endregion

        #region ssl handshake
        /// <summary>
        /// Performs SSL Handshake with device
        /// </summary>
        /// <param name="state">StateObject</param>
        private void DoSSLHandshake(StateObject state)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger, state);
                // Returns without replying to the client and without disposing state when the
                // target side is already disconnected.
                if (state.serverSocket.Connected == false) // if target socket is not connected , then return
                {
                    return;
                }
                // The reply is 39 bytes: 35 for the status line and 4 for the two CRLF pairs; it
                // overwrites the start of serverEvent.Buffer, including any proxy reply read
                // there, so that buffer must hold at least 39 bytes.
                byte[] msg = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n");
                Buffer.BlockCopy(msg, 0, state.serverEvent.Buffer, 0, msg.Length);          // add ok (200) line to buffer
                state.serverEvent.SetBuffer(0, msg.Length);                                 // set buffer 

                // Relaying starts only in OnOkSent, after this line has been sent, so no tunnel
                // bytes reach the client before the 200 line.
                state.clientSocket.SendAsync(state.serverEvent, OnOkSent, state,true);  // trigger event 
                LogHelper.LogVerboseInfo(false, logger, state);
            }
            catch (Exception ex)
            {

                try {
                    logger.Write(TraceLevel.Error, String.Empty, String.Format(Constants.CLIENTINFO_FOR_LOGGING, state.DeviceID, state.RequestID) + ex.GetMessageForException());
                }
                catch { } // do not throw exception as error will occur for every CONNECT request.
                // Setting state to null clears only the local variable, so the log call after it
                // receives null.
                state.Dispose();
                state = null;
                LogHelper.LogVerboseInfo(false, logger, state);
            }
        }
        #endregion

        /// <summary>
        /// Starts the tunnel once the 200 line has been sent; a send that moved no bytes returns
        /// without starting the tunnel or a timer. The outer try covers the cast of UserToken,
        /// which the inner catch needs to have succeeded.
        /// </summary>
        void OnOkSent(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger, null);
                StateObject state = (StateObject)args.UserToken;
                try
                {
                    if (args.BytesTransferred < 1)
                    {
                        return;
                    }
                    TunnelData(state);
                    LogHelper.LogVerboseInfo(true, logger, null);

                }
                catch (Exception ex)
                {
                    try {
                        logger.Write(TraceLevel.Error, String.Empty, String.Format(Constants.CLIENTINFO_FOR_LOGGING, state.DeviceID, state.RequestID) + ex.GetMessageForException());
                    }
                    catch { }
                    state.Dispose();
                    state = null;
                }
            }
            catch (Exception ex)
            {
                logger.Write(TraceLevel.Error, String.Empty, ex.GetMessageForException());
            }
            LogHelper.LogVerboseInfo(false, logger, null);
        }

        #region Tunnel data
        public void TunnelData(StateObject state)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger, state);
                // Both directions start at once, and each keeps to its own event object:
                // clientEvent alternates between OnClientReceive and OnRemoteSent, and serverEvent
                // between OnRemoteReceive and OnClientSent.
                state.clientSocket.ReceiveAsync(state.clientEvent, OnClientReceive, state,true);// trigger a client receive event
                state.serverSocket.ReceiveAsync(state.serverEvent, OnRemoteReceive, state);// trigger a server receive event
                // A period of -1 makes the timer fire once; OnTimer then decides whether to re-arm
                // or tear down.
                timer = new Timer(OnTimer, state, state.WaitTime, -1);
            }
            catch
            {
                state.Dispose();
            }
            LogHelper.LogVerboseInfo(false, logger, state);
        }

        /// <summary>
        /// A positive count narrows clientEvent to the bytes just received and forwards them to the
        /// target. A zero count, which a socket receive reports when the peer has closed, ends this
        /// direction without disposing state, so cleanup is left to the other direction or the
        /// timer.
        /// </summary>
        public void OnClientReceive(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger, null);
                StateObject state = (StateObject)args.UserToken;
                LogHelper.LogVerboseInfo(true, logger, state);
                try
                {
                    int count = args.BytesTransferred;
                    if (count > 0)
                    {
                        state.lastActive = DateTime.Now;
                        state.clientEvent.SetBuffer(0, count);
                        state.serverSocket.SendAsync(state.clientEvent, OnRemoteSent, state);
                    }
                    LogHelper.LogVerboseInfo(false, logger, state);
                }
                catch
                {
                    state.Dispose();
                    state = null;
                }
            }
            catch (Exception ex)
            {
                logger.Write(TraceLevel.Error, String.Empty, ex.GetMessageForException());
            }
            LogHelper.LogVerboseInfo(false, logger, null);
        }

        /// <summary>
        /// After data has been forwarded to the target, starts the next client receive and a fresh
        /// timer; the early return skips the closing log call. A zero-byte send ends the
        /// client-to-target direction without disposing.
        /// </summary>
        public void OnRemoteSent(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger, null);
                StateObject state = (StateObject)args.UserToken;
                LogHelper.LogVerboseInfo(true, logger, state);
                try
                {
                    int count = args.BytesTransferred;
                    if (count > 0)
                    {
                        state.clientSocket.ReceiveAsync(state.clientEvent, OnClientReceive, state,true);
                        timer = new Timer(OnTimer, state, state.WaitTime, -1);
                        LogHelper.LogVerboseInfo(true, logger, state);
                        return;
                    }
                }
                catch
                {
                    state.Dispose();
                    state = null;
                }
            }
            catch (Exception ex)
            {
                logger.Write(TraceLevel.Error, String.Empty, ex.GetMessageForException());
            }
            LogHelper.LogVerboseInfo(false, logger, null);
        }


        /// <summary>
        /// Mirrors OnClientReceive for target-to-client data, except that a zero-byte read disposes
        /// the whole state after a one-second pause that blocks the callback thread.
        /// </summary>
        public void OnRemoteReceive(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger, null);
                StateObject state = (StateObject)args.UserToken;
                try
                {
                    int count = args.BytesTransferred;
                    if (count > 0)
                    { 
                        state.lastActive = DateTime.Now;
                        state.serverEvent.SetBuffer(0, count);
                        state.clientSocket.SendAsync(state.serverEvent, OnClientSent, state,true);
                    }
                    else
                    {
                        //sleep for 1 second for local proxy server to receive entire response
                        Thread.Sleep(1000);
                        state.Dispose();
                    }
                    LogHelper.LogVerboseInfo(false, logger, state);
                }
                catch
                {
                    state.Dispose();
                    state = null;
                }
            }
            catch (Exception ex)
            {
                logger.Write(TraceLevel.Error, String.Empty, ex.GetMessageForException());
            }
            LogHelper.LogVerboseInfo(false, logger, null);
        }

        /// <summary>
        /// Closes the target-to-client loop by issuing the next target receive and arming a fresh
        /// timer; a zero-byte send stops this direction without disposing.
        /// </summary>
        public void OnClientSent(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger, null);
                StateObject state = (StateObject)args.UserToken;
                LogHelper.LogVerboseInfo(true, logger, state);
                try
                {
                    int count = args.BytesTransferred;
                    if (count > 0)
                    {
                        state.serverSocket.ReceiveAsync(state.serverEvent, OnRemoteReceive, state);//event raised for 302,304 in which state.isNewRequestReceived=true not required
                        timer = new Timer(OnTimer, state, state.WaitTime, -1);
                    }
                    LogHelper.LogVerboseInfo(false, logger, state);
                }
                catch
                {
                    state.Dispose();
                    state = null;
                }
            }
            catch (Exception ex)
            {
                logger.Write(TraceLevel.Error, String.Empty, ex.GetMessageForException());
                LogHelper.LogVerboseInfo(false, logger, null);
            }
        }

        /// <summary>
        /// HTTP variant that is used as a completion callback: client bytes go to a new
        /// ProxyServer's ReceiveHeaderCallback instead of OnClientReceive, while target replies
        /// loop through OnRemoteReceiveHTTP and OnClientSentHTTP.
        /// </summary>
        public void TunnelDataHTTP(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger, null);
                StateObject state = (StateObject)args.UserToken;
                LogHelper.LogVerboseInfo(true, logger, state);
                try
                {
                    ProxyServer proxy = new ProxyServer(logger); 
                    state.clientSocket.ReceiveAsync(state.clientEvent, proxy.ReceiveHeaderCallback , state,true);// trigger a client receive event
                    state.serverSocket.ReceiveAsync(state.serverEvent, OnRemoteReceiveHTTP, state);// trigger a server receive event
                    timer = new Timer(OnTimer, state, state.WaitTime, -1);
                    LogHelper.LogVerboseInfo(false, logger, state);
                }
                catch
                {
                    state.Dispose();
                    state = null;
                }
            }
            catch(Exception ex)
            {
                logger.Write(TraceLevel.Error, String.Empty, ex.GetMessageForException());
            }
            LogHelper.LogVerboseInfo(false, logger, null);
        }
        
        public void OnRemoteReceiveHTTP(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger, null);
                StateObject state = (StateObject)args.UserToken;
                LogHelper.LogVerboseInfo(true, logger, state);
                try
                {
                    int count = args.BytesTransferred;
                    int encryptedCount = count;
                    if (count > 0)
                    {
                        // args.Buffer is taken whole. With encryption on, only its first count
                        // bytes are encrypted with state.IPRijndael, and encryptedCount receives
                        // the output length; with encryption off, a 1000-byte read leaves
                        // encryptedCount at 1000.
                        byte[] encryptedData = args.Buffer;
                        state.lastActive = DateTime.Now;
                        if (config.Encryption)
                        {
                            encryptedData = ERGCryptography.Encrypt(encryptedData, state.IPRijndael, count, out encryptedCount);
                        }
                        // BlockCopy copies the entire array, so an encrypted result longer than
                        // serverEvent.Buffer throws and the catch disposes the state; SetBuffer
                        // then limits the send to encryptedCount bytes.
                        Buffer.BlockCopy(encryptedData, 0, state.serverEvent.Buffer, 0, encryptedData.Length);// Information to be send
                        state.serverEvent.SetBuffer(0, encryptedCount);// No of Bytes to be sent
                        state.clientSocket.SendAsync(state.serverEvent, OnClientSentHTTP, state,true );
                    }
                    else
                    {
                        //sleep for 1 second for local proxy server to receive entire response
                        Thread.Sleep(1000);
                        // After a zero-byte read, the state is kept when isNewRequestReceived is
                        // set, and disposed otherwise.
                        if (!state.isNewRequestReceived)
                        {
                            state.Dispose();
                        }
                    }
                    LogHelper.LogVerboseInfo(false, logger, state);
                }
                catch
                {
                    state.Dispose();
                }
            }
            catch(Exception ex)
            {
                logger.Write(TraceLevel.Error, String.Empty, ex.GetMessageForException());
            }
            LogHelper.LogVerboseInfo(false, logger, null);
        }

        /// <summary>
        /// Works like OnClientSent but keeps the loop on OnRemoteReceiveHTTP, so later replies also
        /// pass through the encryption step when it is configured.
        /// </summary>
        public void OnClientSentHTTP(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger, null);
                StateObject state = (StateObject)args.UserToken;
                LogHelper.LogVerboseInfo(true, logger, state);
                try
                {
                    int count = args.BytesTransferred;
                    if (count > 0)
                    {
                        state.serverSocket.ReceiveAsync(state.serverEvent, OnRemoteReceiveHTTP, state);//event raised for 302,304 in which state.isNewRequestReceived=true not required
                        timer = new Timer(OnTimer, state, state.WaitTime, -1);
                    }
                    LogHelper.LogVerboseInfo(true, logger, null);
                }
                catch
                {
                    state.Dispose();
                    state = null;
                }
                LogHelper.LogVerboseInfo(false, logger, state);
            }
            catch(Exception ex)
            {
                logger.Write(TraceLevel.Error, String.Empty, ex.GetMessageForException());
            }
            LogHelper.LogVerboseInfo(false, logger, null);
        }
        #endregion


        /// <summary>
        /// Releases only the timer currently held in the field and leaves the StateObject and its
        /// sockets untouched; errors are swallowed.
        /// </summary>
        public void Dispose()
        {
            try { 
            Dispose(true);
            GC.SuppressFinalize(true);
            }
            catch { }
        }

        protected virtual void Dispose(bool disposing)
        {
            try {
                if (timer != null)
                {
                    timer.Dispose();
                }
            }
            catch { }
        }

        /// <summary>
        /// Idle check, where WaitTime is in milliseconds. Example with WaitTime 30000: activity at
        /// 0 s and 20 s, and a timer armed at 0 s that fires at 30 s. It sees 10000 ms elapsed and
        /// re-arms for a full 30000 ms. At 60 s it sees 40000 ms, which exceeds WaitTime, so it
        /// logs the timeout and disposes the state.
        /// </summary>
        private void OnTimer(Object obj)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger, null);
                StateObject state = (StateObject)obj;
                LogHelper.LogVerboseInfo(true, logger, state);
                if ((DateTime.Now - state.lastActive).TotalMilliseconds > state.WaitTime)
                {
                    // This disposes whichever timer the field holds, which may not be the one now
                    // firing; the state.disposed check skips the log and Dispose when that flag is
                    // already set.
                    timer.Dispose();
                    if (!state.disposed)
                    {
                        try {
                            logger.Write(TraceLevel.Error, String.Empty, String.Format(Constants.TimeOutError, state.RequestID, state.browserRequest.RequestHeader.firstLine));
                        }
                        catch { }
                        state.Dispose();
                    }
                }
                else
                {
                    // Re-arms for a full WaitTime rather than the remaining time, so teardown can
                    // come up to about twice WaitTime after the last activity.
                    timer = new Timer(OnTimer, state, state.WaitTime, -1);
                }
                LogHelper.LogVerboseInfo(false, logger, state);
            }
            catch
            {
            }
            LogHelper.LogVerboseInfo(false, logger, null);

        }
    }
}
