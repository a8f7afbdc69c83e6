/*
 * Handles an authentication request read from a client socket and answers it with a bare HTTP
 * status line. ProcessRequest copies the username, password and deviceId headers into a
 * UserDetails. If the request targets the user-authentication URI, it runs an LDAP check whose
 * callback goes on to the device check only on a 200; otherwise it goes straight to the device
 * check with the shared admin bearer token. The device check's callback reads the JSON compliance
 * items. Every path ends in SendResponseToClient, which updates the client's entry in
 * ValidDeviceListWrapper and sends the status through the state's socket; EndSend then disposes
 * the state.
 */
namespace Dratavo.ERG.Server.RequestHandlers
{
    #region references
    using System;
    using System.Net.Sockets;
    using Common;
    using Utils;
    using Dratavo.ERG.Entities;
    using Dratavo.ERG.Server.Configuration;
    using Dratavo.ERG.Server.Server;
    using System.Net;
    using Newtonsoft.Json;
    using Dratavo.ERG.Server.Implementation.Authencation;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using Dratavo.Diagnostics;
    using System.Web;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.IO;
    using Infrastructure;
    #endregion
    /// <summary>
    /// Authetication Handler
    /// </summary>
    public class AutheticationHandler : IRequestHandler
    {
        #region constants

        /// <summary>
        /// Response - write response protocol
        /// </summary>
        private string response = "HTTP/1.1 {0} - {1}\r\n\r\n";

        #endregion
        /// <summary>
        /// Configuration reader
        /// </summary>
        private ConfigurationReader config;

        /// <summary>
        /// Server Trace
        /// </summary>
        private IProgramTrace logger;

        /// <summary>
        /// Result - Http Response
        /// </summary>
        private string result;

        #region constructor

        /// <summary>
        /// Authetication handler constructor.
        /// </summary>
        /// <param name="logger">logger</param>
        /// <param name="config">config</param>
        public AutheticationHandler(IProgramTrace logger,ConfigurationReader config)
        {
            // Initialize logger.
            LogHelper.LogVerboseInfo(true, logger, null);
            this.logger = logger;
            this.config = config;
            LogHelper.LogVerboseInfo(false, logger, null);
        }
        #endregion constructor

        #region public methods
        
        /// <summary>
        /// ProcessRequest
        /// </summary>
        /// <param name="objState">request state object</param>
        public void ProcessRequest(object objState)
        {
            // The outer try also covers the cast of objState, so a bad state object is only logged
            // here and nothing is disposed or sent.
            try
            {
                // Log info.
                LogHelper.LogVerboseInfo(true, logger, null);
                // Get state object
                StateObject state = (StateObject)objState;
                // Log info
                LogHelper.LogVerboseInfo(true, logger, state);

                // Any failure in this inner try disposes the state, so the request gets no
                // response from this method.
                try
                {
                    //Map object to data to UserDetails model
                    UserDetails user = new UserDetails();
                    // The password header is URL-decoded, so an encoded value such as "a%40b"
                    // reaches LDAP as "a@b"; username and deviceId are used exactly as sent.
                    this.MapUserDetails(user, state.browserRequest);
                    // The device id is copied onto the state so the async callbacks, the
                    // valid-device list update and the CLIENTINFO_FOR_LOGGING log lines can all
                    // identify the device.
                    state.DeviceID = user.DeviceId;
                    
                    string contentString = state.browserRequest.Content;

                    if (state.browserRequest.RequestHeader.firstLine.Contains(Constants.DummyMobiControlAuthenticationUri)
                        || ("http://" + state.browserRequest.RequestHeader["Host"] + state.browserRequest.RequestHeader.ResourcePath).Contains(Constants.DummyMobiControlAuthenticationUri))
                    {
                        // User path: the LDAP credential check runs first, and its callback starts
                        // the device check only if LDAP returns 200.
                        AuthenticateUser(user, state);
                    }
                    else
                    {
                        // Device-only path: no credentials are checked, only the device's
                        // compliance state through DeviceAuthCallBack.
                        AuthenticateDevice(state.DeviceID, state, this.DeviceAuthCallBack);
                    }
                    // Log info
                    LogHelper.LogVerboseInfo(false, logger, state);
                }
                catch (Exception ex)
                {
                    //Log Exception
                    try
                    {
                        // Logging has its own try so that a logging failure cannot skip the
                        // Dispose that follows.
                        logger.Write(TraceLevel.Error, string.Empty, string.Format(Dratavo.ERG.Common.Constants.CLIENTINFO_FOR_LOGGING, state.DeviceID, state.RequestID) + ex.GetMessageForException());
                    }
                    catch 
                    { 
                    }
                    //Dispose
                    state.Dispose();
                    
                    // Log info
                    LogHelper.LogVerboseInfo(false, logger, null);
                }
            }
            catch (Exception ex)
            {
                //Log Exception
                logger.Write(TraceLevel.Error, string.Empty, ex.GetMessageForException());
                // Log info
                LogHelper.LogVerboseInfo(false, logger, null);
            }
        }
       
        /// <summary>
        /// To Map Request with UserDetails
        /// </summary>
        /// <param name="user">UserDetails model</param>
        /// <param name="request">Http Request object</param>
        public void MapUserDetails(UserDetails user, RequestProcessor request)
        {
            // Log info
            LogHelper.LogVerboseInfo(true, logger, null);

            user.UserId = request.RequestHeader["username"];
            user.Password = HttpUtility.UrlDecode(request.RequestHeader["password"]);
            user.DeviceId = request.RequestHeader["deviceId"];
            // ClientId and SecretId come from the server configuration, not from the request, so
            // every user record carries the server's own client credentials.
            user.ClientId = config.ClientId;
            user.SecretId = config.SecretId;

            // Log info
            LogHelper.LogVerboseInfo(false, logger, null);
        }

        /// <summary>
        /// Send Response to client
        /// </summary>
        /// <param name="userAuthResponse">HttpResponseMessage except controller</param>
        /// <param name="state">Processor request object</param>
        public void SendResponseToClient(HttpResponseMessage userAuthResponse, StateObject state)
        {
            // Log info
            LogHelper.LogVerboseInfo(true, logger, null);
            // Send Response to request client.
            
            try
            {
                DeviceInfo user;
                try
                {
                    // The out parameters of TryRemove and TryGetValue below overwrite this
                    // instance, so it only serves as an initial value.
                    user = new DeviceInfo();
                    // On 200 the device id is moved under this client's ClientId key; any other
                    // status removes the client's entry.
                    if (userAuthResponse.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // If some entry, under any key, already records this DeviceID, it is
                        // removed first so the id ends up under the current ClientId. Single
                        // throws when more than one entry holds the id; that exception is caught
                        // below, and the response is still sent.
                        if (ValidDeviceListWrapper.ValidDeviceIDList.Where(x => x.Value.DeviceID == state.DeviceID).Count() > 0)
                        {
                            ValidDeviceListWrapper.TryRemove(ValidDeviceListWrapper.ValidDeviceIDList.Where(x => x.Value.DeviceID == state.DeviceID).Single().Key, out user, true);
                        }
                        // The entry stored under this client's ClientId is read, stamped with the
                        // device id and written back.
                        ValidDeviceListWrapper.TryGetValue(state.ClientId, out user);
                        user.DeviceID = state.DeviceID;
                        ValidDeviceListWrapper.AddOrUpdate(state.ClientId, user, true);
                    }
                    else
                    {
                        // A failed check drops the client from the valid-device list.
                        ValidDeviceListWrapper.TryRemove(state.ClientId, out user, true);
                    }
                }
                catch(Exception ex)
                {
                    // Failures while updating the list are logged at Information level only; the
                    // status line below is still built and sent.
                    logger.Write(TraceLevel.Information, "", ex.Message);
                }

                // For example, Unauthorized becomes "HTTP/1.1 401 - Unauthorized" followed by a
                // blank line; the body is always empty.
                result = string.Format(response, (int)userAuthResponse.StatusCode, userAuthResponse.StatusCode.ToString());
                SendResponse(result, state);
            }
            catch (Exception)
            {
                //Close The handler connection.
                state.Dispose();
            }
            
            // Log info
            LogHelper.LogVerboseInfo(false, logger, null);
        }

        /// <summary>
        /// Authenticate User
        /// </summary>
        /// <param name="user">UserDetail object</param>
        /// <param name="state">Processor Request object</param>
        public void AuthenticateUser(UserDetails user, StateObject state)
        {
            // Log info
            LogHelper.LogVerboseInfo(true, logger, null);

            try
            {
                //Authenticate LDAP with callback function updation
                LDAPAuthentication auth = new LDAPAuthentication(user, logger, config);
                // LDAPAuthCallBack is passed as the callback, so the rest of the user path runs
                // asynchronously in that method.
                auth.AuthenticateUser(state, this.LDAPAuthCallBack, false);
            }
            catch (Exception ex)
            {
                // A 500 is sent before logging, so the client gets its answer even if the log
                // write then throws.
                SendResponseToClient(new HttpResponseMessage(HttpStatusCode.InternalServerError), state);
                logger.Write(TraceLevel.Error, string.Empty, string.Format(Dratavo.ERG.Common.Constants.CLIENTINFO_FOR_LOGGING, state.DeviceID, state.RequestID) + ex.GetMessageForException());
            }

            // Log info
            LogHelper.LogVerboseInfo(false, logger, null);
        }

        /// <summary>
        /// Authenticate Device
        /// </summary>
        /// <param name="deviceId">Device ID string</param>
        /// <param name="state">Processor Request object</param>
        /// <param name="callback">Callback invoked with the device verification response</param>
        public void AuthenticateDevice(string deviceId, StateObject state,authCallBack callback)
        {
            // Log info
            LogHelper.LogVerboseInfo(true, logger, null);

            // The admin token is shared by all requests. It is refreshed under
            // AdminLDAPAuthorization.LockObj so that concurrent requests wait for a single refresh
            // instead of each fetching its own.
            try
            {
                object objLock = null;
                // Login using admin user
                lock (objLock = AdminLDAPAuthorization.LockObj)
                {
                    // Counter above zero marks a reset in progress; the refresh is skipped then,
                    // and the wait loop below handles it.
                    if (AdminLDAPAuthorization.Counter == 0)
                    {
                        // A refresh is due once LastUpdated is older than
                        // (TokenExpirationTimeInSec - TokenRefreshTimeInSec) seconds. For example,
                        // with 3600 and 300 the token is renewed once it is more than 3300 seconds
                        // old, which is 300 seconds before it would expire.
                        if (AdminLDAPAuthorization.LastUpdated.Ticks < DateTime.Now.AddSeconds(-1 * (AdminLDAPAuthorization.TokenExpirationTimeInSec - config.TokenRefreshTimeInSec)).Ticks)
                        {
                            // Get a new access token
                            AdminLDAPAuthorization adminLdap = new AdminLDAPAuthorization(logger, config);
                            // The refresh runs synchronously while the lock is held, so other
                            // device checks block until it finishes.
                            adminLdap.AuthorizeAdminLDAPUser(false);
                        }
                    }
                }
                // only in case reset is in progress sleep the thread and wait for that to complete.
                while (AdminLDAPAuthorization.Counter > 0) { Thread.Sleep(2000); }
                
                // The token is read after the lock is released and after any reset has finished,
                // because Counter has dropped back to zero.
                string token = AdminLDAPAuthorization.Token;

                logger.Write(TraceLevel.Verbose, "", state.RequestID + ":" + "Token for Device Authentication acquired");

                AuthenticationHeaderValue authHeader = new AuthenticationHeaderValue("Bearer", token);

                // Verify if its valid device
                DeviceAuthentication devAuthentication = new DeviceAuthentication(state);
                // VerifyDevice gets the bearer token and the callback; the outcome arrives later
                // in that callback, not in this method.
                devAuthentication.VerifyDevice(token, callback);
            }
            catch (Exception ex)
            {
                // Exceptions from the token refresh or from starting the verification end the
                // request with a 500.
                logger.Write(TraceLevel.Error, string.Empty, string.Format(Dratavo.ERG.Common.Constants.CLIENTINFO_FOR_LOGGING, state.DeviceID, state.RequestID) + ex.GetMessageForException());
                //Send internal server error to the client
                SendResponseToClient(new HttpResponseMessage(HttpStatusCode.InternalServerError), state);
            }
            // Log info
            LogHelper.LogVerboseInfo(false, logger, null);
        }
        
       

        /// <summary>
        /// Receives the device-verification web response for the state object and reads its body
        /// without blocking. The body string is then handled in DeviceAuthCallBackHandling on the
        /// continuation.
        /// </summary>
        public void DeviceAuthCallBack(System.Net.WebResponse result, object stateObj)
        {
            // Log info
            LogHelper.LogVerboseInfo(true, logger, null);

            try
            {
                StateObject state = (StateObject)stateObj;
                try
                {
                    // A response that is not an HttpWebResponse throws here and is answered with a
                    // 500 by the catch below.
                    var response = (HttpWebResponse)result;
                    var stream = response.GetResponseStream();

                    // The reader is disposed when the read completes, not before it does.
                    StreamReader read = new StreamReader(stream);
                    // The continuation has no options, so it also runs after a failed read. In
                    // that case x.Result rethrows inside the try and the exception is discarded,
                    // with no response sent.
                    read.ReadToEndAsync().ContinueWith(x =>
                        {
                            using (read)
                            {
                                try
                                {
                                    this.DeviceAuthCallBackHandling(x.Result, state);   
                                }
                                catch
                                { }
                            }
                        });
                }
                catch (Exception ex)
                {
                    // This 500 covers only failures before the read starts; if the cast of
                    // stateObj fails, the outer catch swallows the error and nothing is sent.
                    SendResponseToClient(new HttpResponseMessage(HttpStatusCode.InternalServerError), state);
                    logger.Write(TraceLevel.Error, string.Empty, ex.GetMessageForException());
                }
            }
            catch (Exception)
            {
                
            }
            // Log info
            LogHelper.LogVerboseInfo(false, logger, null);
           
        }

        /// <summary>
        /// To handle the call back called after completion of Device Authentication async request.
        /// </summary>
        /// <param name="result">Response Result</param>
        /// <param name="state">Processor Request Object</param>
        private void DeviceAuthCallBackHandling(string result, StateObject state)
        {
            try
            {
                try
                {
                    //Custom jsonsetting required, handles null
                    JsonSerializerSettings jsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore };
                    bool isAuthenticated = false;

                    // An empty body deserializes to null, so the next line throws and the catch
                    // sends a 500.
                    JsonWebDeviceResponse responseObject = JsonConvert.DeserializeObject<JsonWebDeviceResponse>(result, jsonSettings);
                    if (responseObject.ComplianceItems != null && responseObject.ComplianceItems.Count > 0)
                    {
                        // First throws when no item has the type "IsEnabled" (and later
                        // "IsEnrolled"), and the catch turns that into a 500. If several items
                        // share a type, only the first one counts.
                        if (responseObject.ComplianceItems.Where(x => x.ComplianceType == "IsEnabled").First().ComplianceValue)
                        {
                            if (responseObject.ComplianceItems.Where(x => x.ComplianceType == "IsEnrolled").First().ComplianceValue)
                            {
                                // A 200 requires both flags to be true. For example, items
                                // [IsEnabled=true, IsEnrolled=false] fall through to the 401
                                // below.
                                isAuthenticated = true;
                                SendResponseToClient(new HttpResponseMessage(HttpStatusCode.OK), state);
                            }
                        }
                    }
                    // An empty or absent ComplianceItems list also leads to 401.
                    if (!isAuthenticated)
                    {
                        SendResponseToClient(new HttpResponseMessage(HttpStatusCode.Unauthorized), state);
                        // After the 401 is sent, the admin authorization is run again; this is the
                        // same call AuthenticateDevice uses to get a new token, but here it is
                        // made without holding LockObj.
                        AdminLDAPAuthorization adminLdap = new AdminLDAPAuthorization(logger, config);
                        adminLdap.AuthorizeAdminLDAPUser(false);
                    }
                    
                }
                catch (Exception ex)
                {
                    SendResponseToClient(new HttpResponseMessage(HttpStatusCode.InternalServerError), state);
                    logger.Write(TraceLevel.Error, string.Empty, ex.GetMessageForException());
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Receives the LDAP web response and reads its body asynchronously. The response object is
        /// passed on as well, because the decision rests on its status code rather than on the
        /// body.
        /// </summary>
        private void LDAPAuthCallBack(System.Net.WebResponse result, object stateObj)
        {
            // Log info
            LogHelper.LogVerboseInfo(true, logger, null);

            try
            {
                StateObject state = (StateObject)stateObj;
                try
                {
                    HttpWebResponse response = (HttpWebResponse)result;

                    var stream = response.GetResponseStream();
                    // The reader is disposed when the read completes, not before it does.
                    StreamReader read = new StreamReader(stream);
                    // With OnlyOnRanToCompletion, a faulted or canceled read skips the
                    // continuation entirely, so no response is sent for that request.
                    read.ReadToEndAsync().ContinueWith
                        (x =>
                        {
                            using (read)
                            {
                                try
                                {
                                    this.LDAPAuthCallBackHandling(x.Result, state, response);
                                }catch
                                {}
                            }
                        }, TaskContinuationOptions.OnlyOnRanToCompletion);
                }
                catch (Exception ex)
                {
                    // Here the log is written before the 500 is sent, unlike AuthenticateUser.
                    logger.Write(TraceLevel.Error, string.Empty, string.Format(Dratavo.ERG.Common.Constants.CLIENTINFO_FOR_LOGGING, state.DeviceID, state.RequestID) + ex.GetMessageForException());
                    SendResponseToClient(new HttpResponseMessage(HttpStatusCode.InternalServerError), state);
                }
            }
            catch (Exception)
            {
                
            }
            // Log info
            LogHelper.LogVerboseInfo(false, logger, null);
        }
        
        /// <summary>
        /// To handle the call back called after completion of LDAP Authentication async request.
        /// </summary>
        /// <param name="result">Response Result</param>
        /// <param name="state">Processor Request Object</param>
        /// <param name="response">HttpWebResponse</param>
        private void LDAPAuthCallBackHandling(string result, StateObject state, HttpWebResponse response)
        {
            try
            {
                try
                {
                    // Only a 200 from LDAP continues to the device check; the deserialized token
                    // object is not consulted afterwards.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        //custom jsonsettings, ignore missing properties and null value
                        JsonSerializerSettings jsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore };

                        WebTokenJsonResponse responseObject = JsonConvert.DeserializeObject<WebTokenJsonResponse>(result, jsonSettings);

                        //If authentication successfull, check only the device id has any profile assigned to it
                        AuthenticateDevice(state.DeviceID, state,this.DeviceAuthCallBack);
                    }
                    else
                    {
                        // Any other LDAP status is passed straight through. For example, a 401
                        // from LDAP becomes "HTTP/1.1 401 - Unauthorized" to the client.
                        SendResponseToClient(new HttpResponseMessage(response.StatusCode), state);
                    }
                }
                catch (WebException ex)
                {
                    logger.Write(TraceLevel.Error, string.Empty, string.Format(Dratavo.ERG.Common.Constants.CLIENTINFO_FOR_LOGGING, state.DeviceID, state.RequestID) + ex.GetMessageForException());
                    SendResponseToClient(new HttpResponseMessage(HttpStatusCode.InternalServerError), state);
                }
            }
            catch (Exception)
            {
                
            }
        }

        #endregion

        #region private methods
        /// <summary>
        /// Send the response to the client
        /// </summary>
        /// <param name="response">The response text.</param>
        /// <param name="state">The state object for the client.</param>
        private void SendResponse(string response, StateObject state)
        {
            try
            {
                // Log info
                LogHelper.LogVerboseInfo(true, logger, state);
                // ASCII encoding gives one byte per character, so the count on the next line
                // equals the array length.
                byte[] encryptedBuffer = Encoding.ASCII.GetBytes(response);
                int encryptedLength = Encoding.ASCII.GetByteCount(response);

                // The status line is logged before encryption, so the log holds the plaintext.
                logger.Write(TraceLevel.Verbose, "", state.RequestID + ":" + response);

                if (config.Encryption)
                {

                    // When encryption is on, the buffer is replaced by its ciphertext under the
                    // state's Rijndael key, and encryptedLength is updated to the new size.
                    encryptedBuffer = ERGCryptography.Encrypt(encryptedBuffer, state.IPRijndael, encryptedLength, out encryptedLength);
                }
                // The bytes are copied into the state's server event buffer at offset 0. That
                // buffer must be at least this large, or BlockCopy throws and the state is
                // disposed below.
                Buffer.BlockCopy(encryptedBuffer, 0, state.serverEvent.Buffer, 0, encryptedBuffer.Length);
                // SetBuffer limits the send to exactly the response bytes, whatever else remains
                // in the shared buffer.
                state.serverEvent.SetBuffer(0, encryptedLength);
                // EndSend is passed along as the completion handler, and the state object goes
                // with the send.
                state.clientSocket.SendAsync(state.serverEvent, EndSend, state, true);
            }
            catch (Exception ex)
            {
                // The log write is guarded so that a logging failure cannot prevent the Dispose
                // below.
                try
                {
                    //log exception
                    logger.Write(TraceLevel.Error, string.Empty, ex.GetMessageForException());
                }
                catch 
                {
                }
                //Close the client connection
                state.Dispose();
            }
            // Log info
            LogHelper.LogVerboseInfo(false, logger, state);
        }

        /// <summary>
        /// Operation invoked when request processing is completed and responded
        /// to the client.
        /// </summary>
        /// <param name="sender">The client socket.</param>
        /// <param name="args">The processor socket event object</param>
        private void EndSend(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                // Log info.
                LogHelper.LogVerboseInfo(true, logger, null);
                // The StateObject travels in the send's UserToken, which is the only place EndSend
                // can find it.
                StateObject state = (StateObject)args.UserToken;// args locally should not be used.
               LogHelper.LogVerboseInfo(true, logger, state);
                try
                {
                    LogHelper.LogVerboseInfo(false, logger, state);
                    // Disposing the state here ends the request once the status line has been
                    // sent.
                    state.Dispose();
                    // If Dispose throws, this assignment is skipped, so the catch below still
                    // holds the state and disposes it a second time.
                    state = null;
                }
                catch (Exception ex)
                {
                    //log exception
                    try
                    {
                        logger.Write(TraceLevel.Error, string.Empty, string.Format(Dratavo.ERG.Common.Constants.CLIENTINFO_FOR_LOGGING, state.DeviceID, state.RequestID) + ex.GetMessageForException());
                    }
                    catch 
                    {
                    }
                    //Close the client connection
                    state.Dispose();
                }
            }
            catch (Exception ex)
            {
                //log exception
                logger.Write(TraceLevel.Error, string.Empty, ex.GetMessageForException());
            }
            // Log info
            LogHelper.LogVerboseInfo(false, logger, null);
        }
        #endregion
    }
}
