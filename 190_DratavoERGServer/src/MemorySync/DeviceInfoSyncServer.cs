/*
 * Runs a small TCP server through which proxy servers share their in-memory device list. Start
 * binds and listens, and the accept loop then gives each new connection a pooled
 * SocketAsyncEventArgs whose token collects the request text. ProcessReceive keeps reading until
 * the request looks complete. ProcessRequest then answers a get-all, add or remove request against
 * ValidDeviceListWrapper. The send completion closes the connection and returns the args to the
 * pool, so each connection carries one request and one response.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Dratavo.Diagnostics;
using Dratavo.ERG.Server.Server;
using Dratavo.ERG.Entities;
using Newtonsoft.Json;

using Dratavo.ERG.Server.Utils;
using Dratavo.ERG.Common;

namespace Dratavo.ERG.Server.MemorySync
{
    public class DeviceInfoSyncServer : IDisposable
    {
        #region private and protected members

        /// <summary>
        /// Size of each pooled receive buffer. A read of exactly this many bytes is taken to mean
        /// more data may follow.
        /// </summary>
        private const int DEFAULT_BUFFER_SIZE = 4096;

        private const int opsToPreAlloc = 2;

        private IProgramTrace logger;

        private BufferManager m_bufferManager;

        private Socket listenSocket;

        private SocketAsyncEventArgsPool m_readWritePool;

        private int m_numConnectedSockets;

        private int m_numConnections = 100;

        #endregion

        #region private and protected methods

        #region public method

        public DeviceInfoSyncServer(IProgramTrace logger)
        {
            this.logger = logger;
            m_numConnectedSockets = 0;
            // The total is 4096 × 100 × 2 = 819,200 bytes, with 4096 bytes per operation.
            m_bufferManager = new BufferManager(DEFAULT_BUFFER_SIZE * m_numConnections * opsToPreAlloc, DEFAULT_BUFFER_SIZE);
            m_readWritePool = new SocketAsyncEventArgsPool();
        }
        #endregion

        #region start init and accept section

        /// <summary>
        /// Must run before accepting. Each of the 100 args gets IO_Completed as its handler and a
        /// buffer slice before it enters the pool. Start calls this itself.
        /// </summary>
        public void Init()
        {
            this.m_bufferManager.InitBuffer();
            SocketAsyncEventArgs readWriteEventArg;
            for (int i = 0; i < m_numConnections; i++)
            {
                readWriteEventArg = new SocketAsyncEventArgs();
                readWriteEventArg.Completed += new EventHandler<SocketAsyncEventArgs>(IO_Completed);
                this.m_bufferManager.SetBuffer(readWriteEventArg);
                this.m_readWritePool.Push(readWriteEventArg);
            }
        }

        public void Start(string address, int port)
        {
            Init();

            IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Parse(address), port);
            this.listenSocket = new Socket(localEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

            this.listenSocket.Bind(localEndPoint);
            // start the server with a listen backlog of 100 connections
            this.listenSocket.Listen(100);

            StartAccept(null);
        }

        /// <summary>
        /// Args being reused must have AcceptSocket cleared, since AcceptAsync needs it null.
        /// ProcessAccept always passes null, so each accept uses fresh args. A synchronous
        /// completion is handled right here and calls StartAccept again, so a run of immediate
        /// accepts recurses on this stack.
        /// </summary>
        public void StartAccept(SocketAsyncEventArgs acceptEventArg)
        {
            if (acceptEventArg == null)
            {
                acceptEventArg = new SocketAsyncEventArgs();
                acceptEventArg.Completed += new EventHandler<SocketAsyncEventArgs>(AcceptEventArg_Completed);
            }
            else
            {
                acceptEventArg.AcceptSocket = null;
            }

            if (!this.listenSocket.AcceptAsync(acceptEventArg))
            {
                ProcessAccept(acceptEventArg);
            }
        }

        private void AcceptEventArg_Completed(object sender, SocketAsyncEventArgs e)
        {
            ProcessAccept(e);
        }

        private void ProcessAccept(SocketAsyncEventArgs e)
        {
            // OperationAborted is what a pending accept gets when the listening socket is closed,
            // so Dispose ends the loop. Other errors restart accepting with fresh args.
            if (e.SocketError != SocketError.Success || e.AcceptSocket == null)
            {
                if (e.SocketError != SocketError.OperationAborted)
                {
                    StartAccept(null);
                }
                return;
            }

            Interlocked.Increment(ref m_numConnectedSockets);

            logger.Write(TraceLevel.Info, "", "Client connection accepted. There are {0} clients connected to the server",
                m_numConnectedSockets);


            // The read args come from the pool; the accept args are left behind and fresh ones are
            // made for the next accept.
            SocketAsyncEventArgs readEventArgs = this.m_readWritePool.Pop();
            AsyncUserToken userToken = new AsyncUserToken(e.AcceptSocket, readEventArgs);
            readEventArgs.UserToken = userToken;
            if (!e.AcceptSocket.ReceiveAsync(readEventArgs))
            {
                ProcessReceive(readEventArgs);
            }

            StartAccept(null);
        }

        #endregion

        #region send end receive section

        /// <summary>
        /// Only receives and sends use these pooled args; accepts have their own handler, so any
        /// other operation is unexpected here.
        /// </summary>
        private void IO_Completed(object sender, SocketAsyncEventArgs e)
        {
            // determine which type of operation just completed and call the associated handler
            switch (e.LastOperation)
            {
                case SocketAsyncOperation.Receive:
                    ProcessReceive(e);
                    break;
                case SocketAsyncOperation.Send:
                    ProcessSend(e);
                    break;
                default:
                    throw new ArgumentException("The last operation completed on the socket was not a receive or send");
            }
        }

        private void ProcessReceive(SocketAsyncEventArgs e)
        {
            AsyncUserToken token = (AsyncUserToken)e.UserToken;

            // Zero bytes means the peer has closed its side.
            if (e.BytesTransferred == 0 || e.SocketError != SocketError.Success)
            {
                CloseClientSocket(e);
                return;
            }

            token.SetData(e);

            // The whole accumulated text is parsed again on every read, not only the new bytes.
            var content = token.sb.ToString();
            var header = new RequestProcessor(content, logger);
            RequestHelper requestHelper = new RequestHelper(logger);
            requestHelper.PrepareRequest(header.RequestHeader, false);
            var contentLength = header.RequestHeader["Content-Length"];
            // A Content-Length of "default" leaves this at -1, so the length test below always
            // passes. A value that is neither "default" nor a number closes the connection.
            long contentTobeProcessed = -1;
            if (contentLength != "default" && !Int64.TryParse(contentLength, out contentTobeProcessed))
            {
                CloseClientSocket(e);
                return;
            }
            ///For HTTP, the EOF required to end the response is being appended on the device server
            ///while sending the first response of chunk data. Also the EOF is 5 bytes long instead of 4
            ///since the text is converted to \r\n0\r\n\r\n.The transfer of 2 bytes is shown in the network packets also.
            if (content.IndexOf("<EOF>") > -1 || (e.BytesTransferred < DEFAULT_BUFFER_SIZE && header.Content.Length >= contentTobeProcessed))
            {
                // The request counts as complete when the text holds <EOF>, or when the last read
                // was shorter than 4096 bytes and the body has reached Content-Length. For
                // example, with Content-Length 300, a 450-byte read carrying a 300-character body
                // is processed, while a full 4096-byte read always waits for more.
                ProcessRequest(header, token, e);
            }
            else
            {
                // Reads again into the same buffer slice; SetData has already copied the earlier
                // bytes into the token's text.
                if (!token.Connection.ReceiveAsync(e))
                {
                    ProcessReceive(e);
                }
            }
        }

        /// <summary>
        /// The three request checks are tested separately. The reply always starts with a 200
        /// status line and a blank line, and only a get-all request adds the JSON list after them.
        /// </summary>
        private void ProcessRequest(RequestProcessor request, AsyncUserToken token, SocketAsyncEventArgs e)
        {

            var content = token.sb.ToString();

            StringBuilder message = new StringBuilder();
            message.Append("HTTP/1.1 200 OK\r\n\r\n");
            RequestHelper requestHelper = new RequestHelper(logger);
            if (requestHelper.InternalMemSyncGetAll(request.RequestHeader))
            {
                ValidDeviceListWrapper ob = new ValidDeviceListWrapper();
                ConcurrentDictionary<string, DeviceData> listToSend = new ConcurrentDictionary<string, DeviceData>();
                foreach (KeyValuePair<string, DeviceInfo> item in ValidDeviceListWrapper.ValidDeviceIDList)
                {
                    // Only the device id, registration time and Rijndael key are copied for each
                    // entry.
                    var deviceData = new DeviceData() { DeviceID = item.Value.DeviceID, DeviceRegisterTime = item.Value.DeviceRegisterTime, key = item.Value.IPRijndaelObj.Key };
                    listToSend.AddOrUpdate(item.Key, deviceData, (key, oldValue) => deviceData);
                }
                string transferObject = JsonConvert.SerializeObject(listToSend);
                message.Append(transferObject);
            }
            if (requestHelper.InternalMemSyncAdd(request.RequestHeader))
            {
                ConcurrentDictionary<string, DeviceData> obj = null;
                try
                {
                    // Malformed JSON is ignored, so an add request with a bad body still gets the
                    // 200 reply.
                    obj = JsonConvert.DeserializeObject<ConcurrentDictionary<string, DeviceData>>(request.Content);
                }
                catch (JsonException)
                { }
                if (obj != null)
                {
                    ValidDeviceListWrapper.AddRange(obj);
                }
            }
            if (requestHelper.InternalMemSyncRemove(request.RequestHeader))
            {
                // The raw body is taken as the device id to remove.
                string deviceId = request.Content;
                DeviceInfo temp;
                ValidDeviceListWrapper.TryRemove(deviceId, out temp, false);
            }
            byte[] msg = Encoding.ASCII.GetBytes(message.ToString());
            // Points the args at a new array, replacing their pooled slice; CloseClientSocket
            // restores that slice before the args go back to the pool.
            e.SetBuffer(msg, 0, msg.Length);
            if (!token.Connection.SendAsync(e))
            {
                ProcessSend(e);
            }
        }

        /// <summary>
        /// The response is the last step, so the connection is closed whether or not the send
        /// succeeded.
        /// </summary>
        private void ProcessSend(SocketAsyncEventArgs e)
        {
            CloseClientSocket(e);
        }

        #endregion

        #region close socket section

        /// <summary>
        /// remove client connection
        /// </summary>
        /// <param name="e"></param>
        private void CloseClientSocket(SocketAsyncEventArgs e)
        {
            try
            {
                AsyncUserToken token = e.UserToken as AsyncUserToken;
                try
                {
                    token.Connection.Shutdown(SocketShutdown.Send);
                }
                catch (Exception)
                {

                }
                // Close runs even when Shutdown fails, because that failure is caught on its own.
                token.Connection.Close();

                // decrement the counter keeping track of the total number of clients connected to the server
                Interlocked.Decrement(ref m_numConnectedSockets);

                logger.Write(TraceLevel.Info, "", "A client has been disconnected from the server. There are {0} clients connected to the server", m_numConnectedSockets);
                // Without restoring the token's buffer, offset and count, the pooled args would
                // keep pointing at the response array instead of their slice of the shared buffer.
                e.SetBuffer(token.buffer, token.offSet, token.count);
                this.m_readWritePool.Push(e);
            }
            catch
            { }
        }

        #endregion

        #region helper function

        /// <summary>
        /// dispose socket
        /// </summary>
        public void Dispose()
        {
            try
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Only the listening socket is disposed. This aborts the pending accept, while connections
        /// already open run on until their own exchange closes them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    listenSocket.Dispose();
                }
                catch (Exception)
                { }
            }
        }
        #endregion
        #endregion
    }
}
