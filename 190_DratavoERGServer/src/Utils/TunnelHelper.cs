/*
 * Relays a server's response to the browser through one SocketAsyncEventArgs, state.serverEvent,
 * that is reused for receiving and sending. TunnelData starts with the first received chunk, which
 * holds headers and body. It optionally encrypts the chunk and sends it to the client. While more
 * body bytes are expected, each send completes in receiveFromSource, which receives the next
 * server chunk. That receive completes in sentToDestination, which sends the chunk on. Once the
 * expected total is reached, EndSend disposes the state. The counters on the state drive every
 * step, and any failure disposes the state.
 */
using System;
using System.Net.Sockets;
using System.Text;
using Dratavo.Diagnostics;
using Dratavo.ERG.Server.Configuration;
using Dratavo.ERG.Server.Implementation;

namespace Dratavo.ERG.Server.Utils
{
    public class TunnelHelper
    {
        /// <summary>
        /// Assigned once in the private constructor from the program-wide trace instance.
        /// </summary>
        private IProgramTrace logger
        {
            get;
            set;
        }
        private ConfigurationReader config = ConfigurationReader.GetInstance();
        /// <summary>
        /// Private, so the only instance comes from GetInstance.
        /// </summary>
        private TunnelHelper()
        {                    
            logger = ProgramTrace.GetInstance(config);
        }
        private static object lockObject = new object();
        private static TunnelHelper obj;

        public static TunnelHelper GetInstance()
        {
            // The lock keeps concurrent first calls from creating two instances; later calls still
            // take the lock before returning the same object.
            lock (lockObject)
            {
                if (obj == null)
                {
                    obj = new TunnelHelper();
                }
            }
            return obj;
        }

        /// <summary>
        /// Delegates to the private overload, then logs anything that escapes with the device and
        /// request ids and disposes the state. The nested tries keep a logging failure from
        /// skipping disposal and a disposal failure from escaping.
        /// </summary>
        public void TunnelData(Server.StateObject state, bool tunnelToServer, int newSize)
        {
            LogHelper.LogVerboseInfo(true, logger, state);
            try
            {
                TunnelData(newSize, state);
            }
            catch (Exception e)
            {
                try
                {
                    try
                    {
                        logger.Write(TraceLevel.Error, "", string.Format(Dratavo.ERG.Common.Constants.CLIENTINFO_FOR_LOGGING,
                            state.DeviceID, 
                            state.RequestID) + e.Message);
                    }
                    catch
                    { }
                    state.Dispose();
                }
                catch
                { }
            }
            LogHelper.LogVerboseInfo(false, logger, state);
        }

        /// <summary>
        /// This method will receive the response from server and send it to the browser.
        /// </summary>
        private void TunnelData(int newSize, Server.StateObject state)
        {
            LogHelper.LogVerboseInfo(true, logger, state);
            try
            {
                byte[] newBytes = state.serverEvent.Buffer;
                // Decodes the received bytes as ASCII only to locate the end of the headers.
                string responseString = Encoding.ASCII.GetString
                    (newBytes, 0, state.TotalBytesReceived);

                // Gives the header length in bytes. For "HTTP/1.1 200 OK\r\nA: b\r\n\r\nbody" the
                // blank line starts at 21, so 25 header bytes. Without a blank line IndexOf
                // returns -1 and this is 3.
                int headerEndIndex = responseString.IndexOf("\r\n\r\n") + 4;
                // Encrypts the whole chunk, headers included, and replaces newSize with the
                // encrypted length; otherwise the caller's newSize is sent.
                if (this.config.Encryption)
                {
                    newBytes = ERGCryptography.Encrypt(
                        state.serverEvent.Buffer,
                        state.IPRijndael,
                        state.TotalBytesReceived, out newSize);
                }

                // Body bytes in this chunk; in the example above, 29 received minus 25 gives 4.
                int actualBytesReceived = state.TotalBytesReceived - headerEndIndex;
                // Copies the outgoing bytes back into the shared buffer, which is the same array
                // when unencrypted. An encrypted result longer than the buffer throws and leads to
                // disposal.
                Buffer.BlockCopy(newBytes, 0,
                    state.serverEvent.Buffer, 0, newBytes.Length);
                // Limits the send to newSize bytes from the start of the buffer.
                state.serverEvent.SetBuffer(0, newSize);
                if (state.TotalBytesToBeReceivedFromServer > actualBytesReceived)
                {
                    state.clientSocket.SendAsync(state.serverEvent,
                        new EventHandler<SocketAsyncEventArgs>(receiveFromSource), state, true);
                    // Rebases the counter to body bytes only, so later comparisons with the
                    // expected total count body bytes; in the example it becomes 4.
                    state.TotalBytesReceived = state.TotalBytesReceived - headerEndIndex;
                }
                else
                {
                    // The whole response fit in this chunk, so after sending, EndSend ends the
                    // relay.
                    state.clientSocket.SendAsync(state.serverEvent, new EventHandler<SocketAsyncEventArgs>(EndSend), state, true);
                }
            }
            catch (Exception e)
            {
                try
                {
                    logger.Write(TraceLevel.Error, "", string.Format(Dratavo.ERG.Common.Constants.CLIENTINFO_FOR_LOGGING,
                        state.DeviceID,
                        state.RequestID) + e.Message);
                }
                catch { }
                state.Dispose();
            }
            LogHelper.LogVerboseInfo(false, logger, state);
        }

        /// <summary>
        /// Completion of a send to the client. It clears the shared buffer and, if body bytes are
        /// still outstanding, starts receiving the next server chunk into it. Otherwise it does
        /// nothing further. The outer catch covers a failed cast of the user token.
        /// </summary>
        private void receiveFromSource(object sender, SocketAsyncEventArgs args)
        {
            LogHelper.LogVerboseInfo(true, logger, null);
            try
            {
                Server.StateObject state = (Server.StateObject)args.UserToken;
                LogHelper.LogVerboseInfo(true, logger, state);
                try
                {
                    Array.Clear(state.serverEvent.Buffer, 0,
                    state.serverEvent.Buffer.Length);
                    if (state.TotalBytesToBeReceivedFromServer > state.TotalBytesReceived)
                    {
                        state.serverSocket.ReceiveAsync(state.serverEvent,
                            new EventHandler<SocketAsyncEventArgs>(sentToDestination), state, false);
                    }
                }
                catch (Exception e)
                {
                    try
                    {
                        logger.Write(TraceLevel.Error, "", string.Format(Dratavo.ERG.Common.Constants.CLIENTINFO_FOR_LOGGING,
                            state.DeviceID, 
                            state.RequestID) + e.Message);
                    }
                    catch
                    { }
                    state.Dispose();
                }
                LogHelper.LogVerboseInfo(false, logger, state);
            }
            catch (Exception e)
            {
                try
                {
                    logger.Write(TraceLevel.Error, "", e.Message);
                }
                catch { }
            }
            LogHelper.LogVerboseInfo(false, logger, null);
        }

        /// <summary>
        /// Completion of a receive from the server. It does nothing when either socket is gone, and
        /// it refreshes lastActive for each completed receive.
        /// </summary>
        private void sentToDestination(object sender, SocketAsyncEventArgs args)
        {
            LogHelper.LogVerboseInfo(true, logger, null);
            try
            {
                Server.StateObject state = (Server.StateObject)args.UserToken;
                try
                {
                    LogHelper.LogVerboseInfo(true, logger, state);
                    if (state.clientSocket != null && state.serverSocket != null)
                    {
                        int bytesRead = args.BytesTransferred;
                        state.lastActive = DateTime.Now;

                        int newSize = bytesRead;
                        byte[] newBytes = args.Buffer;
                        if (bytesRead > 0)
                        {
                            if (this.config.Encryption)
                            {
                                newBytes = ERGCryptography.Encrypt(
                                    args.Buffer,
                                    state.IPRijndael,
                                    bytesRead, out newSize);
                            }

                            // Counts the raw received bytes, not the encrypted length, toward the
                            // expected total.
                            state.TotalBytesReceived = state.TotalBytesReceived + bytesRead;

                            Buffer.BlockCopy(newBytes, 0,
                                state.serverEvent.Buffer, 0, newBytes.Length);
                            state.serverEvent.SetBuffer(0, newSize);

                            // More body expected means sending and then receiving again via
                            // receiveFromSource; otherwise the send finishes through EndSend.
                            if (state.TotalBytesToBeReceivedFromServer > state.TotalBytesReceived)
                            {
                                state.clientSocket.SendAsync(state.serverEvent, new EventHandler<SocketAsyncEventArgs>(receiveFromSource), state, true);
                            }
                            else
                            {
                                state.clientSocket.SendAsync(state.serverEvent,
                                    new EventHandler<SocketAsyncEventArgs>(EndSend), state, true);
                            }
                        }
                        else
                        {
                            // Zero bytes means the server closed the connection, so the relay ends
                            // here.
                            state.Dispose();
                            state = null;
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Write(TraceLevel.Error, "", e.Message);
                        state.Dispose();
                }
                LogHelper.LogVerboseInfo(false, logger, state);
            }
            catch (Exception e)
            {
                try
                {
                    logger.Write(TraceLevel.Error, "", e.Message);
                }
                catch { }
            }
            LogHelper.LogVerboseInfo(false, logger, null);
        }

        /// <summary>
        /// The final send to the client completed; disposing the state ends the relay.
        /// </summary>
        private void EndSend(object sender, SocketAsyncEventArgs args)
        {
            LogHelper.LogVerboseInfo(true, logger, null);
            try
            {
                Server.StateObject state = (Server.StateObject)args.UserToken;
                LogHelper.LogVerboseInfo(true, logger, state);
                try
                {
                    state.Dispose();
                    state = null;
                }
                catch(Exception e)
                {
                    try
                    {
                        logger.Write(TraceLevel.Error, "", string.Format(Dratavo.ERG.Common.Constants.CLIENTINFO_FOR_LOGGING,
                            state.DeviceID, 
                            state.RequestID) + e.Message);
                    }
                    catch
                    { }
                    state.Dispose();
                }
                LogHelper.LogVerboseInfo(false, logger, state);
            }
            catch(Exception e)
            {
                try
                {
                    logger.Write(TraceLevel.Error, "", e.Message);
                }
                catch { }
                // On the normal path the exit was already logged with the state; this logs it for
                // the failure path only.
                LogHelper.LogVerboseInfo(false, logger, null);
            }
        }
    }
}
