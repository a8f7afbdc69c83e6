using Dratavo.ERG.Infrastructure;
using Dratavo.ERG.Server.Configuration;
using Dratavo.ERG.Server.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Dratavo.ERG.Server.Server
{
    /// <summary>
    /// 1) This class will maintains all the individual request specific state informations of the Request.
    /// 2) HTTP(CONNECT) Stateful channel is maintained separately
    /// </summary>
    public class StateObject : IDisposable
    {
        /// <summary>
        /// Configuration Reader object
        /// </summary>
        private ConfigurationReader config;

        /// <summary>
        /// Looking for Handling the API Request Processing and callback methods for Proxy at Client end
        /// </summary>
        public EventHandler<SocketAsyncEventArgs> ClientProcessReceive;

        /// <summary>
        /// Looking for Handling the API Request Processing and callback methods for Proxy at Client end
        /// </summary>
        public EventHandler<SocketAsyncEventArgs> ClientProcessSend;

        /// <summary>
        /// Looking for Handling the API Request Processing and callback methods for Proxy at Server end
        /// </summary>
        public EventHandler<SocketAsyncEventArgs> ServerProcessReceive;

        /// <summary>
        /// Looking for Handling the API Request Processing and callback methods for Proxy at Server end
        /// </summary>
        public EventHandler<SocketAsyncEventArgs> ServerProcessSend;

        /// <summary>
        /// Callback method from the Client
        /// </summary>
        public EventHandler<SocketAsyncEventArgs> ClientCallbackMethod;

        /// <summary>
        /// Callback method from the Server
        /// </summary>
        public EventHandler<SocketAsyncEventArgs> ServerCallbackMethod;

        /// <summary>
        /// Http web Request
        /// </summary>
        public HttpWebRequest request;

        /// <summary>
        /// Whether current call is for LDAP (User Validation) or not.
        /// </summary>
        public bool LDAPRequest;

        /// <summary>
        /// Whether current call is for Admin Token request or not
        /// </summary>
        public bool AdminTokenRequest;

        /// <summary>
        /// Client Socket.
        /// </summary>
        public ISocketHandler clientSocket;

        /// <summary>
        /// Server Socket.
        /// </summary>
        public ISocketHandler serverSocket;

        /// <summary>
        /// Client SocketAsyncEventArg.
        /// </summary>
        public SocketAsyncEventArgs clientEvent;

        /// <summary>
        /// Server SocketAsyncEventArg.
        /// </summary>
        public SocketAsyncEventArgs serverEvent;

        /// <summary>
        /// Used for identifying that whether the client async receive event is in progress.
        /// </summary>
        public bool isClientEventInProgress = false;

        /// <summary>
        /// Used for identifying that whether the server async receive event is in progress.
        /// </summary>
        public bool isServerEventInProgress = false;

        /// <summary>
        /// RequestID
        /// </summary>
        public Guid RequestID;

        /// <summary>
        /// This would be true when we have fire the internal API call for the own server.
        /// </summary>
        public bool InternalAPICall;

        /// <summary>
        /// This would be true when an authentication call is fired internally by the server.
        /// </summary>
        public bool InternalAuthCall;

        /// <summary>
        /// Represent the Client Number in Tcp Channel.
        /// </summary>
        public int ClientNumber;

        /// <summary>
        /// Total % Bytes Sent To Other End.
        /// </summary>
        public int TotalBytesSent;

        /// <summary>
        /// Total Bytes Received.
        /// </summary>
        public int TotalBytesReceived;

        /// <summary>
        /// Total Bytes To Be Received From Server.
        /// </summary>
        public int TotalBytesToBeReceivedFromServer;

        /// <summary>
        /// Total Bytes to be Received from Client.
        /// </summary>
        public int TotalBytesToBeReceivedFromClient;

        /// <summary>
        /// Content Lenght
        /// </summary>
        public long contentLength;

        /// <summary>
        /// Header Lenght
        /// </summary>
        public int headerLength;

        /// <summary>
        /// Wait Time
        /// </summary>
        public int WaitTime;

        /// <summary>
        /// To store the content in case of windows auth.
        /// </summary>
        public bool windowsAuthCase;

        /// <summary>
        /// Time when the Socket has been lastly accessed
        /// </summary>
        public DateTime lastActive;

        /// <summary>
        /// CumulativeBuffer
        /// </summary>
        public byte[] cumulativeBuffer;

        /// <summary>
        /// Offset Value to be applied on cumlative buffer
        /// </summary>
        public int offsetValue;

        /// <summary>
        /// Length to Read from cumulative Buffer
        /// </summary>
        public int lengthToRead;

        /// <summary>
        /// Check whether the StateObject is already disposed.
        /// </summary>
        public bool disposed = false;

        /// <summary>
        /// True when the Request is full received at proxy
        /// </summary>
        public bool isResponseReceived;

        /// <summary>
        /// Used for Checking whether things needs to be cleaned or not.
        /// </summary>
        public bool isNewRequestReceived;

        /// <summary>
        /// ClientId
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// DeviceID.
        /// </summary>
        public string DeviceID { get; set; }

        /// <summary>
        /// Rijndael Encryption DataStructure
        /// </summary>
        public RijndaelManaged IPRijndael { get; set; }

        /// <summary>
        /// String Builder to Concatenate Request and Response
        /// </summary>
        public StringBuilder sb = new StringBuilder();

        /// <summary>
        /// Used for Thread Syncronization
        /// </summary>
        private object lockObj = new object();

        /// <summary>
        /// Returns the request Object
        /// </summary>
        public virtual RequestProcessor browserRequest { get; set; }

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public StateObject()
        {
        }

        /// <summary>
        /// Creates a new state with its own request id and a cumulative buffer taken from the pool.
        /// </summary>
        public StateObject(ConcurrentStack<byte[]> bufferPool, ConcurrentStack<byte[]> cumulativeBufferPool)
        {
            // Each state gets its own id, and LogHelper prints it next to the device id.
            RequestID = Guid.NewGuid();
            config = ConfigurationReader.GetInstance();
            // The wait time depends on how many buffers were free in bufferPool when this state
            // was created.
            SetWaitTime(bufferPool.Count);
            Init(bufferPool, cumulativeBufferPool);
        }

        /// <summary>
        /// Takes a cumulative buffer from the pool, skipping empty entries.
        /// </summary>
        private void Init(ConcurrentStack<byte[]> bufferPool, ConcurrentStack<byte[]> cumulativeBufferPool)
        {
            // Pushes a fresh buffer of BufferSize * 2 bytes so the pop below finds one when the
            // pool is empty. If the pool is empty by the time TryPop runs, cumulativeBuffer is
            // left null.
            if (cumulativeBufferPool.Count < 1)
            {
                cumulativeBufferPool.Push(new byte[config.BufferSize * 2]);
            }

            // ElementAt(0) is the top of the stack. Null entries there are popped and thrown away,
            // so the final pop takes the first non-null buffer.
            while (cumulativeBufferPool.Count > 0 && cumulativeBufferPool.ElementAt(0) == null)
            {
                cumulativeBufferPool.TryPop(out cumulativeBuffer);
            }

            cumulativeBufferPool.TryPop(out cumulativeBuffer);
        }

        /// <summary>
        /// Chooses the cleanup wait time depending on how much of the pool is in use.
        /// </summary>
        private void SetWaitTime(int poolCount)
        {
            // Picks the upper wait once at least 40% of the BufferPoolSize * 2 slots are missing
            // from the pool. Example with BufferPoolSize 100: poolCount 120 gives 80 * 10 / 200 =
            // 4, so upper; poolCount 140 gives 60 * 10 / 200 = 3, so lower. BufferPoolSize must
            // not be 0.
            if ((config.BufferPoolSize * 2 - poolCount) * 10 / (config.BufferPoolSize * 2) > 3)
            {
                WaitTime = config.CleanupStateWaitTimeInMilSecUpper;
                return;
            }
            WaitTime = config.CleanupStateWaitTimeInMilSecLower;
        }

        /// <summary>
        /// StateObejct Dispose
        /// </summary>
        public void Dispose()
        {
            // Every exception from disposal is swallowed, so callers never see a failed cleanup.
            try
            {
                lock (lockObj)
                {
                    // Under the lock, a second call on a disposed state does nothing, so events
                    // and buffers go back to their pools once.
                    if (!disposed)
                        Dispose(true);
                }

                GC.SuppressFinalize(this);
            }
            catch (Exception)
            {
            }
            return;
        }

        /// <summary>
        /// Cleanup all the State Object attributes , Buffer , queues used etc.. and RemoveIt from Queue.
        /// </summary>
        protected virtual void Dispose(
           bool disposing)
        {
            if (disposing)
            {
                try
                {
                    if (serverEvent != null && serverEvent.Buffer != null)
                    {
                        //Shutting down the server socket.
                        if (serverSocket != null) serverSocket.Close();
                        //Clearing the Buffer and reInitializing if anything happens it gets reset before assigning it to other users.
                        Array.Clear(serverEvent.Buffer, 0, serverEvent.Buffer.Length);
                        //Its is suppose to be same.
                        if (serverEvent.Buffer.Length != config.ServerBufferSize)
                        {
                            //It should not happend if happens then set it back with appropriate value.
                            serverEvent.SetBuffer(0, config.ServerBufferSize);
                        }
                        // The pooled event keeps no reference to this connection's socket or
                        // state.
                        serverEvent.AcceptSocket = null;
                        serverEvent.UserToken = null;
                        //Dispose the Servereventpool back
                        ProxyServer.serverEventPool.Push(serverEvent);
                        serverEvent = null;
                    }

                    //Cleanup the client stuff now.
                    if (clientEvent != null && clientEvent.Buffer != null)
                    {
                        //Shutting down client connection
                        if (clientSocket != null)
                            clientSocket.Close();

                        //Same as above
                        Array.Clear(clientEvent.Buffer, 0, clientEvent.Buffer.Length);
                        if (clientEvent.Buffer.Length != config.BufferSize)
                        {
                            clientEvent.SetBuffer(clientEvent.Buffer, 0, config.BufferSize);
                        }
                        clientEvent.AcceptSocket = null;
                        clientEvent.UserToken = null;
                        ProxyServer.clientEventPool.Push(clientEvent);
                        clientEvent = null;
                    }

                    if (cumulativeBuffer != null)
                    {
                        Array.Clear(cumulativeBuffer, 0, cumulativeBuffer.Length);
                        // Every array pushed back to the pool is BufferSize * 2 bytes, the same
                        // size Init creates. Array.Resize puts a new array in place of the old
                        // one.
                        if (cumulativeBuffer.Length != (config.BufferSize * 2))
                        {
                            Array.Resize(ref cumulativeBuffer, config.BufferSize * 2);
                        }
                        ProxyServer.cumulativeBufferPool.Push(cumulativeBuffer);
                        // Nulled so this state no longer points at a buffer the pool now owns.
                        cumulativeBuffer = null;
                    }

                    // Any use of sb after dispose throws.
                    sb = null;

                    if (browserRequest != null)
                    {
                        browserRequest.RequestHeader = null;
                        browserRequest.Content = null;
                        browserRequest = null;
                    }

                    // Sockets may already have been closed above. Here they are closed only if
                    // still connected, then dropped.
                    if (serverSocket != null)
                    {
                        if (serverSocket.Connected)
                        {
                            serverSocket.Close();
                        }

                        serverSocket = null;
                    }

                    if (clientSocket != null)
                    {
                        if (clientSocket.Connected)
                        {
                            clientSocket.Close();
                        }

                        clientSocket = null;
                    }

                    bool isLockSuccessful = false;
                    try
                    {
                        // The overload with the ref flag means Exit runs only if the lock was
                        // actually taken.
                        Monitor.Enter(ProxyServer.stateList, ref isLockSuccessful);
                        {
                            ProxyServer.stateList.Remove(this);
                        }
                    }
                    finally
                    {
                        if (isLockSuccessful)
                        {
                            Monitor.Exit(ProxyServer.stateList);
                        }
                    }

                    ClientId = null;
                    DeviceID = null;
                    // Set only when every step above finished without throwing. Otherwise it stays
                    // false, and a later Dispose runs the cleanup again.
                    disposed = true;
                }
                catch
                {
                }
            }
        }
    }
}
