/*
 * Runs a TCP proxy. Connections are accepted with pooled SocketAsyncEventArgs, and each request is
 * read, parsed and passed on. On the way it may lose a 36-character client ID prefix, be decrypted
 * with the device's Rijndael object and be checked against ValidDeviceListWrapper. It then goes
 * either straight to a handler from RequestHandlerFactory or on to the target once the host
 * resolves and an upstream socket connects. Start must come first, since Init fills the static
 * event and buffer pools and RunServer posts the first accept. Connections are served at once only
 * while both event pools hold more than one entry and none are queued; otherwise they wait in
 * connectionPool for HandleRequestPool.
 */
namespace Dratavo.ERG.Server
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using Dratavo.Diagnostics;
    using Dratavo.ERG.Common;
    using Dratavo.ERG.Entities;
    using Dratavo.ERG.Server.Configuration;
    using Dratavo.ERG.Server.Factory;
    using Dratavo.ERG.Server.Implementation;
    using Dratavo.ERG.Server.MemorySync;
    using Dratavo.ERG.Server.Server;
    using Dratavo.ERG.Server.Utils;
    using Dratavo.ERG.Infrastructure;

    /// <summary>
    /// ProxyServer 
    /// </summary>
    public sealed class ProxyServer
    {
        /// <summary>
        /// Operations to pre-allocate.
        /// </summary>        
        private const int opsToPreAlloc = 2;
        /// <summary>
        /// Trace Logger. 
        /// </summary>
        private IProgramTrace logger;
        /// <summary>
        /// To dedect wther server is running or not. 
        /// </summary>
        private volatile bool isRunning = false;
        /// <summary>
        /// State List. 
        /// </summary>
        public static volatile List<StateObject> stateList = new List<StateObject>();
        /// <summary>
        /// Buffer Pool
        /// </summary>
        public static volatile ConcurrentStack<byte[]> bufferPool = new ConcurrentStack<byte[]>();
        /// <summary>
        /// Cumulative Buffer Pool
        /// </summary>
        public static volatile ConcurrentStack<byte[]> cumulativeBufferPool = new ConcurrentStack<byte[]>();
        /// <summary>
        /// Connection for Buffer Pool
        /// </summary>
        public static volatile ConcurrentQueue<SocketAsyncEventArgs> connectionPool = new ConcurrentQueue<SocketAsyncEventArgs>();
        /// <summary>
        /// Connection count
        /// </summary>
        private static int count = 0;
        /// <summary>
        /// Socket Event Pool
        /// </summary>
        public static SocketAsyncEventArgsPool clientEventPool = new SocketAsyncEventArgsPool();
        /// <summary>
        /// Server Event Pool
        /// </summary>
        public static SocketAsyncEventArgsPool serverEventPool = new SocketAsyncEventArgsPool();
        /// <summary>
        /// Close Reason
        /// </summary>
        private CloseReason closeReason;
        /// <summary>
        /// Error Message
        /// </summary>
        private string closeErrorMessage;
        /// <summary>
        /// Socket Handler
        /// </summary>
        private SocketHandler serverSocket = null;
        /// <summary>
        /// Configuration
        /// </summary>
        private ConfigurationReader configuration = ConfigurationReader.GetInstance();
        /// <summary>
        /// Key manager
        /// </summary>
        private IKeyManager keyManager = null; 
        /// <summary>
        /// To restore Utf-8 Encoding in Device Server [Temporary Solution]
        /// </summary>
        private bool forceUtf8 = false;

        /// <summary>
        /// Passed to RequestHelper.PrepareRequest for every parsed request header; the accessors
        /// only store and return the flag.
        /// </summary>
        public bool ForceUtf8
        {
            get { return forceUtf8; }
            set { forceUtf8 = value; }
        }
        /// <summary>
        /// Get server exit reason.
        /// </summary>
        public CloseReason ExitReason
        {
            // Set to ClosedByUser once RunServer has bound and posted the first accept, and to
            // Error when binding or listening throws a SocketException; before RunServer it holds
            // the enum's default value.
            get { return closeReason; }
        }
        /// <summary>
        /// Server termination due to an error.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                // Only an Error exit carries a message; reading it after a normal start throws
                // InvalidOperationException instead of returning null.
                if (closeReason == CloseReason.Error)
                {
                    return closeErrorMessage;
                }
                else
                {
                    throw new InvalidOperationException("The server has not exited with error.");
                }

            }
        }
        /// <summary>
        /// To check weather server is running or not. 
        /// </summary>
        public bool IsRunning
        {
            // Set true by RunServer before it binds and cleared by Stop; the field is volatile, so
            // a read from another thread sees the latest write.
            get { return isRunning; }
        }

        
        /// <summary>
        /// Initializes a new instance of the <see cref="ProxyServer"/> class.
        /// </summary>
        /// <param name="logger">Passing Instance of Traces Class.</param>
        public ProxyServer(IProgramTrace logger)
        {
            this.logger = logger;
            // The key manager is obtained once here with the same logger, and Init later uses it
            // to delete and regenerate the key container.
            keyManager = KeyManager.GetInstance(this.logger);
        }

        /// <summary> 
        /// Clean Up Routine. 
        /// </summary> 
        public void Stop()
        {
            // Stop needs a prior RunServer call, because serverSocket is null until RunServer
            // creates it; clearing the flag first lets RunServer pass its running check again
            // afterwards.
            isRunning = false;
            serverSocket.Close();
        }

        /// <summary>
        /// Starting Point of The Server.
        /// </summary>
        /// <param name="port">Port Number on which server will start listening call.</param>
        /// <param name="address">IP Address on which server will bind</param>
        /// <param name="configuration">
        /// The ConfigurationReader instance.
        /// </param>
        public void Start(int port, string address, ConfigurationReader configuration)
        {
            try
            {
                // Init runs before the passed configuration is stored, so pool counts and buffer
                // sizes come from the ConfigurationReader.GetInstance() value the field started
                // with; the passed instance is used from RunServer onward.
                Init();
                LogHelper.LogVerboseInfo(true, this.logger); 

                this.configuration = configuration;

                //Need to use the configuration that has been passed.
                RunServer(port, address);
                // The AppSettings value is a string: a missing key converts to false, while a
                // value that is not a boolean string throws FormatException, which the general
                // catch logs and rethrows after the main listener is already accepting.
                if (Convert.ToBoolean(ConfigurationManager.AppSettings["IsDeviceSyncFeatureOn"]))
                {
                    RunDeviceSyncServer(address, configuration);
                }

                //Calling a seperate thread to handle the request pool
                new Thread(() =>
                {
                    // Drains connections queued in connectionPool; it loops forever, and
                    // IsBackground means the process can exit without waiting for it.
                    HandleRequestPool();
                }) { IsBackground = true }.Start();

                var adminLDAP = new AdminLDAPAuthorization(this.logger, this.configuration);
                new Thread(() =>
                {
                    // Admin LDAP authorization runs on its own background thread, so Start does
                    // not wait for it to finish.
                    adminLDAP.AuthorizeAdminLDAPUser(true);
                }) { IsBackground = true }.Start();

                var cleanup = new CleanUp(this.logger, this.configuration);
                new Thread(() =>
                    {
                        // StartCleanUp gets true on this startup thread, whereas the accept paths
                        // start extra CleanUp runs with false whenever stateList grows past
                        // MaxStateMemoryLimit.
                        cleanup.StartCleanUp(true);
                    })
                { IsBackground = true }.Start();

                // Start blocks for 100 ms before its exit trace; nothing waits on the three
                // threads after that.
                Thread.Sleep(100);
                LogHelper.LogVerboseInfo(false, this.logger);
            }
            catch (SocketException)
            {
                // Socket errors are rethrown without an error trace here; when they came from Bind
                // or Listen, RunServer has already recorded them in closeReason and
                // closeErrorMessage.
                LogHelper.LogVerboseInfo(false, this.logger);
                throw;
            }
            catch (Exception exception)
            {
                // Any other failure is logged at Error level and rethrown, so the caller still
                // receives the original exception.
                this.logger.Write(TraceLevel.Error, string.Empty, exception.GetMessageForException());
                LogHelper.LogVerboseInfo(false, this.logger);
                throw;
            }
        }

        /// <summary>
        /// Method To Start Listening on given port number.
        /// </summary>
        /// <param name="port">Port number on which server will listen client</param>
        /// <param name="address">IP Address on which server will bind</param>
        public void RunServer(int port, string address)
        {
            try
            {
                // ServicePointManager settings are process-wide and apply to outbound connections
                // made through the .NET HTTP stack, not to the raw sockets this class opens;
                // DefaultConnectionLimit reuses MaxConnection as the per-host limit.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3
                | SecurityProtocolType.Tls
                | SecurityProtocolType.Tls11
                | SecurityProtocolType.Tls12;
                ServicePointManager.DefaultConnectionLimit = this.configuration.MaxConnection;
                ServicePointManager.Expect100Continue = false;
                LogHelper.LogVerboseInfo(true, this.logger); 

                // A second RunServer call while the flag is set throws before any socket is
                // created; the flag is set before binding, so it covers the whole start sequence.
                if (isRunning)
                {
                    throw new InvalidOperationException(Constants.SERVER_RUNNNING_MESSAGE);
                }

                isRunning = true;

                // Create a TCP/IP socket.
                serverSocket = new SocketHandler(AddressFamily.InterNetwork, 
                    SocketType.Stream, 
                    ProtocolType.Tcp, 
                    logger);        
                    
                try
                {
                    // Bind the socket to the local endpoint and 
                    // listen for incoming connections.

                    serverSocket.Bind(IPAddress.Parse(address), port);
                    // The listen backlog uses MaxConnection, the same value given to the HTTP
                    // connection limit above.
                    serverSocket.Listen(configuration.MaxConnection);
                    // The first accept uses a fresh args object. OnConnectCallback also posts a
                    // new one for each later accept instead of reusing the completed one, since
                    // the completed args stay with their accepted socket until a StateObject takes
                    // it or it waits in connectionPool.
                    SocketAsyncEventArgs acceptEventArg = new SocketAsyncEventArgs();
                    this.StartAccept(acceptEventArg);
                    
                    // Recorded only after Bind, Listen and the first accept are issued without
                    // throwing, so ExitReason reports ClosedByUser for a server that started
                    // normally.
                    closeReason = CloseReason.ClosedByUser;
                    this.logger.Write(TraceLevel.Error, "", "Server Started on " + address + " : " + port.ToString());
                }
                catch (SocketException sockEx)
                {
                    // A bind or listen failure is stored for ExitReason and ErrorMessage before
                    // the exception travels on to Start.
                    closeReason = CloseReason.Error;
                    closeErrorMessage = sockEx.Message;
                    throw;
                }
                catch (OutOfMemoryException)
                {
                }
                LogHelper.LogVerboseInfo(false, this.logger);
            }
            catch (SocketException)
            {
                LogHelper.LogVerboseInfo(false, this.logger);
                throw;
            }
            catch (Exception exception)
            {
                this.logger.Write(TraceLevel.Error, string.Empty, exception.GetMessageForException());
                LogHelper.LogVerboseInfo(false, this.logger);
                throw;
            }
        }

        /// <summary>
        /// To run DeviceSync SocketServer.
        /// </summary>
        /// <param name="address">
        /// Address for the server
        /// </param>
        /// <param name="config">
        /// Configuration Reader for the Proxy server
        /// </param>
        public void RunDeviceSyncServer(string address, IConfigurationReader config)
        {
            var devProc = new DeviceServerProcessor();
            // The processor's static Init runs with this configuration and logger before the sync
            // listener starts on DevicIDSyncPort, on the same address as the proxy.
            DeviceServerProcessor.Init(config, logger);
            var deviceSyncSocketServer = new DeviceInfoSyncServer(logger);
            deviceSyncSocketServer.Start(address, config.DevicIDSyncPort);

            // UpdateListFromAnotherServer runs on the calling thread, with a null argument, after
            // the sync listener has started.
            devProc.UpdateListFromAnotherServer(null);
        }

        /// <summary>
        /// Begins an operation to accept a connection request from the client.
        /// </summary>
        /// <param name="e">The SocketAsyncEventArgs object used for the accept operation.</param>
        private void StartAccept(SocketAsyncEventArgs e)
        {
            LogHelper.LogVerboseInfo(true, this.logger);
            // Each args object passed here is new, so the handler is attached once per object;
            // OnConnectCallback runs when that accept completes.
            e.Completed += new EventHandler<SocketAsyncEventArgs>(OnConnectCallback);
            serverSocket.AcceptAsync(e);
            LogHelper.LogVerboseInfo(false, this.logger);
        }

        /// <summary>
        /// This method is the callback method associated with the pooled socket operations. 
        /// This method is called when an operation is complete or an error occurred and call the same methods with related values.
        /// </summary>
        /// <param name="sender">Represent the source of the event.</param>
        /// <param name="e">The SocketAsyncEventArgs object created to represent this specific operation.</param>
        public void IO_Completed(object sender, SocketAsyncEventArgs e)
        {
            try
            {
                // The UserToken is cast to StateObject outside the inner try; a null token skips
                // both routing and disposal, and a token of another type throws into the outer
                // catch.
                StateObject state = (StateObject)e.UserToken;                
                if (e.SocketError == SocketError.Success)
                {
                    try
                    {
                        if (state != null)
                        {
                            // Init wires every pooled client and server event to this method, so
                            // the sender's remote endpoint is compared with the state's client
                            // socket first and its server socket second to tell which side
                            // completed.
                            if (state.clientSocket != null && ((Socket)sender).RemoteEndPoint.Equals(state.clientSocket.Socket.RemoteEndPoint))
                            {
                                if (e.LastOperation == SocketAsyncOperation.Receive)
                                {
                                    // The client side's in-progress flag is cleared before the
                                    // receive delegate runs, so it is already false while that
                                    // delegate executes.
                                    state.isClientEventInProgress = false;
                                    if (state.ClientProcessReceive != null)
                                    {
                                        state.ClientProcessReceive(sender, e);
                                    }
                                }
                                else if (e.LastOperation == SocketAsyncOperation.Send)
                                {
                                    if (state.ClientProcessSend != null)
                                    {
                                        state.ClientProcessSend(sender, e);
                                    }
                                }
                            }
                            else if (state.serverSocket != null && ((Socket)sender).RemoteEndPoint.Equals(state.serverSocket.Socket.RemoteEndPoint))
                            {
                                if (e.LastOperation == SocketAsyncOperation.Receive)
                                {
                                    // The server side keeps its own in-progress flag, cleared the
                                    // same way before its receive delegate runs.
                                    state.isServerEventInProgress = false;
                                    if (state.ServerProcessReceive != null)
                                    {
                                        state.ServerProcessReceive(sender, e);
                                    }
                                }
                                else if (e.LastOperation == SocketAsyncOperation.Send)
                                {
                                    if (state.ServerProcessSend != null)
                                    {
                                        state.ServerProcessSend(sender, e);
                                    }
                                }
                                else if (e.LastOperation == SocketAsyncOperation.Connect)
                                {
                                    // A completed connect on the server side goes to the same
                                    // delegate as a completed send.
                                    if (state.ServerProcessSend != null)
                                    {
                                        state.ServerProcessSend(sender, e);
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        // An exception from routing or from a delegate, including a sender whose
                        // RemoteEndPoint can no longer be read, disposes the state; the disposed
                        // check keeps Dispose from running twice.
                        if (state != null)
                        {
                            if (!state.disposed)
                            {
                                state.Dispose();
                            }
                        }                        
                    }
                }
                else
                {
                    // A failed socket operation, such as a reset by the peer, ends the connection
                    // by disposing its state, without a log entry.
                    if (state != null)
                    {
                        if (!state.disposed)
                        {
                            state.Dispose();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Only failures outside the disposal paths reach this log, such as an invalid cast
                // of UserToken.
                this.logger.Write(TraceLevel.Error, "", "IO_Completed:" + exception.GetMessageForException());
            }
        }
        /// <summary>
        /// Callback method associated with Socket.ReceiveAsync operation. 
        /// This method is called when an operation is complete and call the same method with related values.
        /// </summary>
        /// <param name="sender">
        /// Represent the source of the event.
        /// </param>
        /// <param name="args">
        /// The SocketAsyncEventArgs object created to represent this specific operation.
        /// </param>
        public void ReceiveHeaderCallback(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, this.logger); 
                
                StateObject state = (StateObject)args.UserToken;
                LogHelper.LogVerboseInfo(true, this.logger, state); 
               
                try
                {
                    state.lastActive = DateTime.Now; //Set Last Active Time
                    if (state != null && state.clientSocket != null)
                    {
                        int bytesReceived = args.BytesTransferred;
                        string request;
                       
                        // Marked on every completed receive, including one that transferred zero
                        // bytes.
                        state.isNewRequestReceived = true;
                        // A zero-byte receive, which means the peer closed, skips all parsing and
                        // posts no further receive.
                        if (bytesReceived > 0)
                        {
                            // Until a longer request overrides it, the device lookup key is the
                            // client's IP address text.
                            string key = ((IPEndPoint)state.clientSocket.Socket.RemoteEndPoint).Address.ToString();
                            logger.Write(TraceLevel.Verbose, "", "Incoming Request IP:" + key);
                            request = Encoding.ASCII.GetString(args.Buffer, 0, bytesReceived);
                            logger.Write(TraceLevel.Verbose, "", string.Format(Constants.CLIENTINFO_FOR_LOGGING, state.DeviceID, state.RequestID) + ":before decryption : " + MaskPassword(request));

                            // Requests longer than 35 characters are taken to begin with a
                            // 36-character client ID: for a 300-character request the key becomes
                            // characters 0 to 35, while a 30-character request keeps the IP
                            // address as its key.
                            if (request.Length > 35)
                            {
                                key = request.Substring(0, 36); //Extracting ClientID to match DeviceList. 
                            }
                            bool decryptionRequired = true;
                            // When this state already has a ClientId and isResponseReceived is
                            // false, the stored ID becomes the key and the flag stops the prefix
                            // from being stripped; decryption itself still runs below, and the
                            // chunk is also treated as a complete request without waiting for
                            // <EOF>.
                            if (!state.isResponseReceived && !string.IsNullOrWhiteSpace(state.ClientId))
                            {
                                key = state.ClientId;
                                decryptionRequired = false;
                                state.isResponseReceived = false;
                            }                            
                            //Checking whether it is a new device or The request is type of Authorization
                                                        
                            bool IsValidDevice = ValidDeviceListWrapper.ValidDeviceIDList.ContainsKey(key);

                            // Decryption applies only when it is enabled in configuration and the
                            // request contains neither dummy device URI; those requests, and every
                            // request when Decryption is off, reach parsing as received.
                            if (configuration.Decryption && !request.Contains(Constants.DummyDeviceClearUri) && !request.Contains(Constants.DummyDeviceSyncUri))
                            {
                                //Checking Whether the request needs to be decrypted by ER or It is AndroidDevice o/p
                                                       
                                var currentDevice = new DeviceInfo();
                                // An unregistered key, or one with no DeviceInfo, throws here; the
                                // catch below logs the exception and disposes the state, which
                                // ends the connection.
                                if (IsValidDevice)
                                {
                                    // The key is kept on the state so later chunks on the same
                                    // connection take the stored-ID path above.
                                    state.ClientId = key; //Only Valid deviceID get processed further
                                    ValidDeviceListWrapper.TryGetValue(key, out currentDevice);

                                    if (currentDevice != null)
                                    {
                                        /*Assumption: Client Will always send data in chunk of 4 bytes (except last chunk) for correct decryption.                             
                                          Note: In request header contentlength + 8 bytes should be send because every time data is 
                                                encrypted, 8 bytes of random string is added. So inorder to have proper decryption 
                                                contenttlenth + 8 is sent. 
                                        */
                                        state.IPRijndael = currentDevice.IPRijndaelObj;
                                        // The device's Rijndael object and ID are copied onto the
                                        // state before decryption, so the ID check and logging
                                        // below can use them.
                                        state.DeviceID = currentDevice.DeviceID;

                                        // The decryption input is the client event's own buffer,
                                        // shifted in place.
                                        byte[] dataToDecrypt = state.clientEvent.Buffer;
                                        int DecryptedDataLength = bytesReceived;

                                        if (decryptionRequired)
                                        {
                                            //If data is not encrypted then there will be no ID to check.
                                            request = request.Substring(36);
                                            // With the prefix present, a 1060-byte chunk becomes
                                            // 1024 bytes of ciphertext moved to the start of the
                                            // buffer, and the 36-character ID is removed from both
                                            // the byte count and the request text.
                                            bytesReceived = bytesReceived - 36;

                                            DecryptedDataLength = bytesReceived;
                                            Array.Copy(dataToDecrypt, 36, dataToDecrypt, 0, bytesReceived);
                                        }
                                        else
                                        {
                                            Array.Copy(dataToDecrypt, 0, dataToDecrypt, 0, bytesReceived);
                                        }

                                        // Decrypt reports the plaintext length through
                                        // DecryptedDataLength, which then replaces bytesReceived;
                                        // a zero length leaves the buffer untouched and makes the
                                        // decoded request empty.
                                        dataToDecrypt = 
                                            ERGCryptography.Decrypt(dataToDecrypt, 
                                            state.IPRijndael, 
                                            bytesReceived, 
                                            out DecryptedDataLength, 
                                            state);

                                        bytesReceived = DecryptedDataLength;
                                        if (DecryptedDataLength > 0)
                                        {
                                            // Plaintext larger than BufferSize cannot fit the
                                            // pooled buffer, so the decrypted array becomes the
                                            // event's buffer; otherwise the pooled buffer is
                                            // zeroed and the plaintext copied in, leaving no
                                            // ciphertext bytes after it.
                                            if (DecryptedDataLength > configuration.BufferSize)
                                            {
                                                state.clientEvent.SetBuffer(dataToDecrypt, 0, bytesReceived);
                                            }
                                            else
                                            {
                                                //Clearing buffer to have clean copy of decrypted data
                                                Array.Clear(state.clientEvent.Buffer, 0, state.clientEvent.Buffer.Length);

                                                //Copying decrpted data into Buffer
                                                Buffer.BlockCopy(dataToDecrypt, 0, 
                                                    state.clientEvent.Buffer, 0, bytesReceived);
                                            }                                            
                                        }
                                        // The request text is decoded again as ASCII from the
                                        // plaintext and replaces the text taken from the received
                                        // bytes.
                                        request = Encoding.ASCII.GetString(state.clientEvent.Buffer, 0, bytesReceived);
                                    }
                                    else
                                    {
                                        throw new Exception("Device Key not found, Key : " + key);
                                    }
                                }
                                else
                                {
                                    throw new Exception("Device Not Registered or invalid request");
                                }
                            }
                            
                            // TotalBytesReceived and the event's offset and count both reflect the
                            // byte count after any prefix removal and decryption, not the number
                            // read from the socket.
                            state.TotalBytesReceived = bytesReceived;
                            state.clientEvent.SetBuffer(0, bytesReceived);

                            #region Request Parsing

                            RequestHelper requestHelper = new RequestHelper(logger);
                            // A new helper and processor are built for every chunk; the processor
                            // parses the header from the request text and is kept on the state as
                            // browserRequest.
                            RequestProcessor requestProcessor = new RequestProcessor(request, logger);

                            requestHelper.PrepareRequest(requestProcessor.RequestHeader, forceUtf8);                                                        
                            
                            state.browserRequest = requestProcessor;

                            // This method only ever sets the internal API and internal auth flags
                            // and never clears them, so a flag raised by an earlier chunk on the
                            // same state stays set.
                            if (requestHelper.InternalAPICall(state))
                            {
                                state.InternalAPICall = true;
                            }

                            if (requestHelper.InternalAuthCall(state))
                            {
                                state.InternalAuthCall = true;
                            }

                            try
                            {
                                // For internal auth calls the value between "password:" and the
                                // next CRLF is replaced by asterisks; Replace swaps every
                                // occurrence of that value in the request. If no CRLF follows the
                                // field, building the text throws and the empty catch drops this
                                // log line.
                                if (state.InternalAuthCall && request.ToLower().Contains("password:"))
                                {
                                    int idx = request.ToLower().IndexOf("password:");                                    
                                    logger.Write(TraceLevel.Verbose, "", string.Format(Constants.CLIENTINFO_FOR_LOGGING, state.DeviceID, state.RequestID) + ":" + request.Replace(request.Substring(idx + 9, request.IndexOf("\r\n", idx) - (idx + 9)), "******"));
                                }
                                else
                                {
                                    logger.Write(TraceLevel.Verbose, "", string.Format(Constants.CLIENTINFO_FOR_LOGGING, state.DeviceID, state.RequestID) + ":" + request);
                                }
                            }
                            catch
                            {                                
                            }
                            // For a known device that is not an internal auth call, the list must
                            // hold an entry whose key equals this key and whose DeviceID equals
                            // the one on the state; a null state.DeviceID always fails this check.
                            if (IsValidDevice && (!state.InternalAuthCall))
                            {
                                if (
                                    (from x in ValidDeviceListWrapper.ValidDeviceIDList
                                     where x.Value.DeviceID == state.DeviceID && state.DeviceID != null && x.Key == key 
                                     select x).ToList().Count < 1)
                                {
                                    IsValidDevice = false;
                                }
                            }

                            // Only internal API calls and devices that passed the checks are
                            // proxied; anything else is logged as a warning and its state
                            // disposed.
                            if (state.InternalAPICall || IsValidDevice) 
                            {
                                #region Proxy from here
                                state.sb.Append(request);
                                // A chunk ends the request when it contains <EOF>, when fewer than
                                // BufferSize bytes remain after decryption, or when the stored-ID
                                // path skipped prefix stripping. With a BufferSize of 8192, a full
                                // 8192-byte chunk without <EOF> posts another receive while its
                                // text waits in state.sb.
                                if (request.IndexOf("<EOF>") > -1 || 
                                    (bytesReceived < configuration.BufferSize || 
                                    !decryptionRequired))     //End of file char Retrieved or buffer size not equal with bytesReceived
                                {
                                    // A server event left from an earlier request on this
                                    // connection returns to the pool before a fresh one is popped,
                                    // so the state holds one server event at a time.
                                    DisposeAndRecycleServerEvent(state);
                                    state.serverEvent = serverEventPool.Pop();
                                    // && binds tighter than ||, so this holds for an already
                                    // connected upstream socket in the Windows-auth case, or for
                                    // any internal auth or internal API call; these go straight to
                                    // a request handler without a new connection.
                                    if (state.serverSocket != null && state.serverSocket.Connected && state.windowsAuthCase || state.InternalAuthCall || state.InternalAPICall)
                                    {
                                        var rh = new RequestHandlerFactory().GetRequestHandler(state, 
                                            logger, 
                                            configuration, 
                                            null,
                                            keyManager);
                                        rh.ProcessRequest(state);
                                    }
                                    else
                                    {
                                        // A new upstream socket is made only when the header has
                                        // lines and the blank line that ends it has arrived;
                                        // ResolveHost then calls ConnectToServer with the resolved
                                        // addresses. A header still missing that blank line posts
                                        // another receive.
                                        if (requestProcessor.RequestHeader.HeaderLines.Count > 0 && request.Contains("\r\n\r\n"))
                                        {
                                            state.serverSocket = new SocketHandler(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp, logger);
                                            // Cleared because the new upstream socket has no
                                            // operation pending yet.
                                            state.isServerEventInProgress = false;
                                            requestHelper.ResolveHost(requestProcessor.RequestHeader, ConnectToServer, state);
                                        }
                                        else
                                        {
                                            state.clientSocket.ReceiveAsync(state.clientEvent, ReceiveHeaderCallback, state, true);
                                        }
                                    }
                                }
                                else
                                {                                    
                                    try
                                    {
                                        state.clientSocket.ReceiveAsync(state.clientEvent, ReceiveHeaderCallback, state, true);
                                    }
                                    catch(Exception exception)
                                    {
                                        // A failed follow-up receive is only logged with the
                                        // request header; the local state is then set to null, so
                                        // the exit trace below receives null.
                                        logger.Write(TraceLevel.Error, "",
                                        string.Format(Constants.CLIENTINFO_FOR_LOGGING,
                                        state.DeviceID, state.RequestID) + state.browserRequest.RequestHeader + "\n" +
                                        exception.Message);
                                        state = null;                                    
                                    }
                                }
                                #endregion
                            }
                            else
                            {
                                logger.Write(TraceLevel.Warning, "", "Invalid Device or Request");
                                state.Dispose();
                                state = null;
                            }
                            #endregion Request Parsing
                        }
                    }
                }
                catch (Exception exception)
                {
                    // An exception from parsing, validation or dispatch, including the
                    // unknown-device ones thrown above, is logged with the device and request IDs
                    // where that succeeds, and the state is then disposed.
                    try
                    {
                        this.logger.Write(TraceLevel.Error, string.Empty,
                            string.Format(Constants.CLIENTINFO_FOR_LOGGING,
                            state.DeviceID, state.RequestID) + exception.GetMessageForException());
                    }
                    catch
                    {
                    }
                    state.Dispose();
                }
                LogHelper.LogVerboseInfo(false, this.logger, state); 
            }
            catch (Exception exception)
            {
                // Reached when the handling above throws in turn, for instance when Dispose is
                // called on a null state.
                this.logger.Write(TraceLevel.Error, string.Empty, exception.GetMessageForException());
                LogHelper.LogVerboseInfo(false, this.logger);
            }
        }

        /// <summary>
        /// Re initialize the server event 
        /// </summary>
        /// <param name="state">
        /// State Object
        /// </param>
        private void DisposeAndRecycleServerEvent(StateObject state)
        {
            // An event without a buffer is not returned to the pool. Otherwise the buffer is
            // zeroed, and the window goes back to offset 0 and ServerBufferSize bytes of the same
            // array whenever its length differs. AcceptSocket and UserToken are then cleared, so
            // the event carries no link to this connection before it is pushed.
            if (state.serverEvent != null && state.serverEvent.Buffer != null)
            {
                Array.Clear(state.serverEvent.Buffer, 0, state.serverEvent.Buffer.Length);
                if (state.serverEvent.Buffer.Length != configuration.ServerBufferSize)
                {
                    state.serverEvent.SetBuffer(0, configuration.ServerBufferSize);
                }
                state.serverEvent.AcceptSocket = null;
                state.serverEvent.UserToken = null;
                serverEventPool.Push(state.serverEvent);
            }
        }

        /// <summary>
        /// Masks the value following a password field so it is not written to the log.
        /// </summary>
        /// <param name="text">Text to be logged.</param>
        /// <returns>The text with the password value masked.</returns>
        private static string MaskPassword(string text)
        {
            // The search ignores case; the index found in the lowered text applies to the original
            // because lowering ASCII text keeps its length. Only the first field is masked.
            int idx = text.ToLower().IndexOf("password:");
            if (idx < 0)
            {
                return text;
            }
            int end = text.IndexOf("\r\n", idx);
            // Everything through the nine-character "password:" label and everything from the next
            // CRLF is kept: "password:abc" followed by CRLF becomes "password:******" followed by
            // CRLF. Without a following CRLF, everything after the mask is dropped.
            return text.Substring(0, idx + 9) + "******" + (end < 0 ? string.Empty : text.Substring(end));
        }

        #region Init

        /// <summary>
        /// Initialize RSA Provider and NonBlockin I/O pool.
        /// Called once from Start. 
        /// Initialize Buffers separately. 
        /// </summary>
        private void Init()
        {
            //Create Key, replacing any existing one
            if (keyManager.GetKey(Constants.KeyContainerName) != null)
            {
                keyManager.DeleteKey(Constants.KeyContainerName);
            }
            // Any existing key in the container is deleted first, so every Start works with a
            // newly generated key.
            keyManager.GenerateKey(Constants.KeyContainerName); 

            //Create Packet Pool
            for (int i = 0; i < configuration.BufferPoolSize; i++)
            {
                // Cumulative buffers are twice BufferSize, so a BufferSize of 8192 gives
                // 16384-byte buffers; BufferPoolSize of them are pushed, the same count as each
                // event pool, and every StateObject receives this stack along with bufferPool.
                cumulativeBufferPool.Push(new byte[configuration.BufferSize * 2]);
            }

            //Filling Client EventArgs in pool
            for (int i = 0; i < configuration.BufferPoolSize; i++)
            {               
                // The pools are static, so each call adds BufferPoolSize more entries to whatever
                // they already hold.
                var clientEvent = new SocketAsyncEventArgs();
                byte[] tempBuffer = new byte[configuration.BufferSize];
                clientEvent.SetBuffer(tempBuffer, 0, tempBuffer.Length);
                clientEvent.Completed += new EventHandler<SocketAsyncEventArgs>(IO_Completed);
                clientEventPool.Push(clientEvent);                                   
            }

            //Filling Server EventArgs in pool
            for (int i = 0; i < configuration.BufferPoolSize; i++)
            {
                var serverEvent = new SocketAsyncEventArgs();
                byte[] tempBuffer = new byte[configuration.ServerBufferSize];
                // Client events get BufferSize bytes and server events ServerBufferSize bytes;
                // both kinds are wired to IO_Completed, which tells them apart at completion by
                // remote endpoint.
                serverEvent.SetBuffer(tempBuffer, 0, tempBuffer.Length);
                serverEvent.Completed += new EventHandler<SocketAsyncEventArgs>(IO_Completed);
                serverEventPool.Push(serverEvent);
            }
        }
        #endregion

        #region BackLog EventHandler

        /// <summary>
        /// Begins an operation to accept a connection request from the client.
        /// </summary>
        /// <param name="sender">
        /// source of the event.
        /// </param>
        /// <param name="e">
        /// The SocketAsyncEventArgs object associated with a completed accept operation.
        /// </param>
        private void OnConnectCallback(object sender, SocketAsyncEventArgs e)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, this.logger);
                // The next accept is posted first, with a new args object, so accepting continues
                // while this connection is set up or queued.
                StartAccept(new SocketAsyncEventArgs());
                // The accept counter is incremented atomically; every 1000th accept, such as the
                // 2000th, writes a count line at Error level.
                Interlocked.Increment(ref count);
                if (count % 1000 == 0)
                {
                    this.logger.Write(TraceLevel.Error, "", "Request Count: " + count.ToString() + "\r\n");
                }

                #region Backlog
                // A connection is served here only when each event pool has more than one entry
                // and the backlog is empty, so queued connections are not overtaken. With two
                // client events left, serving one leaves one, and the next accept goes to the
                // backlog.
                if (clientEventPool.Count > 1 &&
                    serverEventPool.Count > 1 &&
                    connectionPool.Count < 1)
                {
                    StateObject state = new StateObject(bufferPool, cumulativeBufferPool);
                    try
                    {
                        // stateList is locked for both the add and the size check; past
                        // MaxStateMemoryLimit entries, every further add starts a CleanUp run with
                        // false on a new thread that is not marked as background.
                        lock (stateList)
                        {
                            stateList.Add(state);
                            if (stateList.Count > this.configuration.MaxStateMemoryLimit)
                            {
                                new Thread(() =>
                                {
                                    new CleanUp(this.logger, this.configuration).StartCleanUp(false);
                                }).Start();
                            }
                        }

                        try
                        {
                            // The accepted socket is wrapped and a client event taken from the
                            // pool; the accept args are disposed only after the handler holds the
                            // socket.
                            state.clientSocket = new SocketHandler(e.AcceptSocket, this.logger);
                            state.clientEvent = clientEventPool.Pop();
                            e.Dispose();
                            e = null;
                        }
                        catch (Exception exception)
                        {
                            try
                            {
                                this.logger.Write(TraceLevel.Error, string.Empty,
                                    string.Format(Constants.CLIENTINFO_FOR_LOGGING,
                                    state.DeviceID, state.RequestID) + exception.GetMessageForException());
                            }
                            catch
                            {
                            }
                            state.Dispose();
                        }
                        state.lastActive = System.DateTime.Now;

                        // The first receive is posted with ReceiveHeaderCallback, which starts the
                        // read, decrypt and dispatch chain for this connection; any exception on
                        // the way is logged and disposes the state.
                        state.clientSocket.ReceiveAsync(state.clientEvent, ReceiveHeaderCallback, state, true);
                    }
                    catch (Exception exception)
                    {
                        try
                        {
                            this.logger.Write(TraceLevel.Error, string.Empty,
                                string.Format(Constants.CLIENTINFO_FOR_LOGGING,
                                state.DeviceID, state.RequestID) + exception.GetMessageForException());
                        }
                        catch
                        {
                            
                        }

                        state.Dispose(); //Dispose state if exception occurs.
                    }
                }
                else
                {
                    // The count is read before enqueueing, so the first queued connection (count
                    // 0) writes a backlog line, as does each one that arrives while 1000, 2000 and
                    // so on are waiting.
                    if (connectionPool.Count % 1000 == 0)
                    {
                        this.logger.Write(TraceLevel.Error, "", "Back log Pool Count: " + connectionPool.Count.ToString() + "\r\n");
                    }
                    // The completed accept args are queued as they are, still holding their
                    // accepted socket, for HandleRequestPool.
                    connectionPool.Enqueue(e);
                }
                #endregion

            }
            catch (Exception exception)
            {
                this.logger.Write(TraceLevel.Error, string.Empty, exception.GetMessageForException());
            }
            LogHelper.LogVerboseInfo(false, this.logger);
        }

        /// <summary>
        /// Connects to the remote host using the last of the resolved addresses.
        /// </summary>
        /// <param name="addresses">Resolved addresses of the remote host.</param>
        /// <param name="stateObj">State object of the request.</param>
        private void ConnectToServer(IPAddress[] addresses, Object stateObj)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, this.logger);

                // Receives the addresses from RequestHelper.ResolveHost; the connection always
                // targets the last address in the array, so an empty array makes the index -1, and
                // the resulting exception is logged and disposes the state.
                StateObject state = (StateObject)stateObj;
                LogHelper.LogVerboseInfo(true, this.logger, state); 
              
                try
                {
                    // With an external proxy enabled, the connection goes to
                    // ExternalProxyServerPort on the resolved address; when proxy authentication
                    // is on, a Basic Proxy-Authorization line with the configured credentials is
                    // added to the header first.
                    if (this.configuration.IsExternalProxyEnabled)
                    {
                        //adding proxy credentials if proxy authentication is enabled 
                        if (this.configuration.IsProxyAuthenticationEnabled)
                        {
                            state.browserRequest.RequestHeader.HeaderLines.Add("Proxy-Authorization: Basic " + this.configuration.GetAuthCredentials);
                        }
                        state.serverSocket.ConnectAsync(state.serverEvent, addresses[addresses.Length - 1],
                            this.configuration.ExternalProxyServerPort, this.OnRemoteConnect, state);
                    }
                    else
                    {
                        RequestHelper requestHelper = new RequestHelper(logger);
                        string ServerName;
                        int ServerPort = 0;
                        // Without a proxy, GetHostInformation derives the port from the Host
                        // header and the header's SecurePort, and that port is used for the
                        // connection.
                        requestHelper.GetHostInformation(state.browserRequest.RequestHeader["Host"],
                            state.browserRequest.RequestHeader.SecurePort, out ServerName, out  ServerPort);
                        state.serverSocket.ConnectAsync(state.serverEvent, addresses[addresses.Length - 1], ServerPort, this.OnRemoteConnect, state);
                    }
                }
                catch (Exception exception)
                {
                    // The header is added to the log when the request has one; each log call sits
                    // in its own try, so a failing log still leads to the state being disposed.
                    if (state != null && state.browserRequest != null && state.browserRequest.RequestHeader != null)
                    {
                        try
                        {
                            this.logger.Write(TraceLevel.Error, "",
                                string.Format(Constants.CLIENTINFO_FOR_LOGGING,
                                state.DeviceID, state.RequestID) + state.browserRequest.RequestHeader + "\n" +
                                exception.Message);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        try
                        {
                            this.logger.Write(TraceLevel.Error, string.Empty,
                                string.Format(Constants.CLIENTINFO_FOR_LOGGING,
                                state.DeviceID, state.RequestID) + exception.GetMessageForException());
                        }
                        catch
                        {
                        }
                    }
                    state.Dispose();
                    state = null;
                }
                LogHelper.LogVerboseInfo(false, this.logger, state);
            }
            catch (Exception ex)
            {
                this.logger.Write(TraceLevel.Error, string.Empty, ex.GetMessageForException());
                LogHelper.LogVerboseInfo(false, this.logger);
            }
        }

        /// <summary>
        /// This method is the callback method associated with Socket.ConnectAsync operation. 
        /// This method is called when the connection to the remote server is complete and processes the request.
        /// </summary>
        /// <param name="sender">source of the event</param>
        /// <param name="args">
        /// The SocketAsyncEventArgs object created to represent this specific operation.
        /// </param>
        private void OnRemoteConnect(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, this.logger);
                StateObject state = (StateObject)args.UserToken;

                try
                {
                    LogHelper.LogVerboseInfo(true, this.logger, state); 
                    if (state != null)
                    {
                        // A missing or unconnected upstream socket means the connect did not
                        // succeed; the state is disposed and no handler runs.
                        if (state.serverSocket == null || (state.serverSocket != null && !state.serverSocket.Connected))
                        {
                            try
                            {
                                this.logger.Write(TraceLevel.Error, "", state.RequestID + " Connection to server aborted, clientId = " + state.RequestID);
                            }
                            catch
                            {
                            }
                            state.Dispose();
                        }
                        else
                        {
                            string cLen = state.browserRequest.RequestHeader["Content-Length"];
                            // The literal "default" becomes -1 for contentLength, and any other
                            // value must parse as a long, so "512" gives 512; a non-numeric value
                            // throws and the catch below disposes the state.
                            long contentLen = cLen == "default" ? -1 : long.Parse(cLen);

                            state.contentLength = contentLen;
                            // headerLength is the byte length of the header as serialized by
                            // ToBytes, so it includes lines added after parsing, such as
                            // Proxy-Authorization.
                            state.headerLength = state.browserRequest.RequestHeader.ToBytes().Length;

                            var rh = new RequestHandlerFactory().GetRequestHandler(state,
                                this.logger,
                                this.configuration,
                                null,
                                keyManager);
                            // The same factory as the direct-dispatch path picks the handler, now
                            // with the upstream connection open.
                            rh.ProcessRequest(state);
                        }
                    }
                }
                catch (Exception exception)
                {
                    try
                    {
                        this.logger.Write(TraceLevel.Error, string.Empty,
                            string.Format(Constants.CLIENTINFO_FOR_LOGGING,
                            state.DeviceID, state.RequestID) + exception.GetMessageForException());
                    }
                    catch
                    {
                    }
                    state.Dispose();
                }
                LogHelper.LogVerboseInfo(false, this.logger, state); 
            }
            catch (Exception exception)
            {
                this.logger.Write(TraceLevel.Error, string.Empty, exception.GetMessageForException());
            }
            LogHelper.LogVerboseInfo(false, this.logger);
        }

        /// <summary>
        /// Processes the pool of requests from the pool and then binds in asynchronous accepting context.
        /// </summary>
        private void HandleRequestPool()
        {
            try
            {
                LogHelper.LogVerboseInfo(true, this.logger);
                // Loops for the life of the process, sleeping 10 ms between passes; each pass
                // drains the backlog while both event pools still hold more than one entry, the
                // same threshold OnConnectCallback uses.
                while (true)
                {
                    try
                    {
                        while (clientEventPool.Count > 1 &&
                            serverEventPool.Count > 1 &&
                            connectionPool.Count > 0)
                        {
                            // A state is created before the dequeue and is set up only if an args
                            // object with a still-connected accepted socket comes out.
                            StateObject state = new StateObject(bufferPool, cumulativeBufferPool);
                            try
                            {
                                SocketAsyncEventArgs e;
                                connectionPool.TryDequeue(out e);
                                // A client that disconnected while waiting in the queue is dropped
                                // by disposing its accept args.
                                if (e != null && e.AcceptSocket.Connected)
                                {
                                    try
                                    {
                                        // From here the setup mirrors OnConnectCallback: record
                                        // the state, wrap the socket, take a client event, dispose
                                        // the accept args and post the first receive.
                                        lock (stateList)
                                        {
                                            stateList.Add(state);
                                            if (stateList.Count > this.configuration.MaxStateMemoryLimit)
                                            {
                                                new Thread(() =>
                                                {
                                                    new CleanUp(this.logger, this.configuration).StartCleanUp(false);
                                                }).Start();
                                            }
                                        }

                                        state.clientSocket = new SocketHandler(e.AcceptSocket, this.logger);
                                        state.clientEvent = clientEventPool.Pop();
                                        e.Dispose();
                                        state.lastActive = System.DateTime.Now;
                                        state.clientSocket.ReceiveAsync(state.clientEvent, ReceiveHeaderCallback, state, true);
                                        this.logger.Write(TraceLevel.Verbose, string.Empty, "HandleRequestPool :- connectionPool dequeue");
                                    }
                                    catch (Exception exception)
                                    {
                                        this.logger.Write(TraceLevel.Error, string.Empty, 
                                            string.Format(Constants.CLIENTINFO_FOR_LOGGING,
                                            state.DeviceID, state.RequestID) + exception.GetMessageForException());
                                    }
                                }
                                else
                                {
                                    if (e != null)
                                    {
                                        e.Dispose();
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                state.Dispose();
                                this.logger.Write(TraceLevel.Error, string.Empty, exception.GetMessageForException());
                            }
                        }
                    }
                    catch
                    {                        
                    }
                    // Any exception raised during a pass is swallowed by the empty catch, so the
                    // loop carries on after this pause.
                    Thread.Sleep(10);
                }
            }
            catch (Exception exception)
            {
                this.logger.Write(TraceLevel.Error, string.Empty, exception.GetMessageForException());
            }
            LogHelper.LogVerboseInfo(false, this.logger);
        }



        #endregion
    }
}
