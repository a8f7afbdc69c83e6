/*
 * Relays a server response to the client chunk by chunk until the server stops sending.
 * OnClientSentHTTP and OnRemoteReceiveHTTP call each other through the StateObject's sockets.
 * After a send to the client that moved data, another receive is started on the server socket, and
 * each received chunk is optionally encrypted and sent on to the client. A zero-byte receive from
 * the server, or an exception inside the loop, disposes the state and ends the relay.
 */
using Dratavo.Diagnostics;
using Dratavo.ERG.Common;
using Dratavo.ERG.Server.Configuration;
using Dratavo.ERG.Server.Server;
using Dratavo.ERG.Server.Utils;
using System;
using System.Net.Sockets;
using System.Threading;

namespace Dratavo.ERG.Server.ResponseHandler
{
    public class HTTP1_0ResponseHandler : IDisposable
    {
        #region Private Members

        private Timer timer;
        private IProgramTrace logger;
        /// <summary>
        /// The configuration singleton is fetched when the handler is created; only its Encryption
        /// flag is read here.
        /// </summary>
        ConfigurationReader config = ConfigurationReader.GetInstance();

        #endregion Private Members

        #region Constructors

        public HTTP1_0ResponseHandler(IProgramTrace logger)
        {
            LogHelper.LogVerboseInfo(true, logger);
            this.logger = logger;
            LogHelper.LogVerboseInfo(false, logger);
        }
        #endregion

        #region Callback for sockets

        private void OnRemoteReceiveHTTP(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger);
                StateObject state = (StateObject)args.UserToken;
                try
                {
                    byte[] buffer = args.Buffer;
                    int ret = args.BytesTransferred;
                    // A zero-byte read means the server has closed its side, so the connection is
                    // torn down instead of an empty chunk being sent.
                    if (ret > 0)
                    {
                        state.lastActive = DateTime.Now;
                        int count = ret;
                        if (config.Encryption)
                            buffer = ERGCryptography.Encrypt(state.serverEvent.Buffer, state.IPRijndael, ret, out count);
                        Buffer.BlockCopy(buffer, 0, state.serverEvent.Buffer, 0, buffer.Length);
                        state.serverEvent.SetBuffer(0, count);
                        state.clientSocket.SendAsync(state.serverEvent, new EventHandler<SocketAsyncEventArgs>(OnClientSentHTTP), state, true);
                    }
                    else
                    {
                        state.Dispose();
                    }
                    LogHelper.LogVerboseInfo(false, logger, state);
                }
                catch
                {
                    state.Dispose();
                }
            }
            catch (Exception ex)
            {

                logger.Write(TraceLevel.Exception, string.Empty, ex.GetMessageForException());
            }
            LogHelper.LogVerboseInfo(false, logger);
        }

        public void OnClientSentHTTP(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger);
                StateObject state = (StateObject)args.UserToken;
                LogHelper.LogVerboseInfo(true, logger, state);
                try
                {
                    int ret = args.BytesTransferred;
                    if (ret > 0)
                    {
                        // Another server read is started only after a send that moved data. A
                        // zero-byte send leaves the loop without disposing the state here.
                        state.serverSocket.ReceiveAsync(state.serverEvent,
                            new EventHandler<SocketAsyncEventArgs>(OnRemoteReceiveHTTP), state, false);
                    }
                }
                catch
                {
                    state.Dispose();
                    state = null;
                }
                LogHelper.LogVerboseInfo(false, logger, state);
            }
            catch (Exception ex)
            {

                logger.Write(TraceLevel.Exception, string.Empty, ex.GetMessageForException());
            }
            LogHelper.LogVerboseInfo(false, logger);
        }

        #endregion

        #region IDisposable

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

        #endregion IDisposable

        /// <summary>
        /// Dispose all managed resources
        /// </summary>
        /// <param name="disposing">indicate whether managed resources are to be disposed</param>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                // Only the timer field is disposed, and only when one has been assigned.
                if (timer != null)
                    timer.Dispose();
            }
            catch { }
        }
    }
}
