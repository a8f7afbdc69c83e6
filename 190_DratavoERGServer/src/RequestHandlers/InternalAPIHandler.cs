/*
 * Answers the proxy's own API requests instead of forwarding them. A request whose first line or
 * reconstructed URL contains DummyDeviceClearUri gets the server's RSA public key as
 * modulus;exponent. Any other request is treated as device registration: an RSA-encrypted session
 * key is read from the raw bytes after a "session: " header and decrypted through the key manager.
 * The key is then turned into a Rijndael object and stored under a fresh GUID device ID in
 * ValidDeviceListWrapper. The response, 200 with that ID or 401 with an empty key, is formatted
 * from PublicKeyResponse and sent unencrypted, and EndSend disposes the state once the send
 * completes.
 */
using Dratavo.Diagnostics;
using Dratavo.ERG.Common;
using Dratavo.ERG.Entities;
using Dratavo.ERG.Infrastructure;
using Dratavo.ERG.Server.Configuration;
using Dratavo.ERG.Server.Server;
using Dratavo.ERG.Server.Utils;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Xml.Serialization;

namespace Dratavo.ERG.Server.RequestHandlers
{
    public class InternalAPIHandler : IRequestHandler
    {
        private ConfigurationReader config = null;
        private IProgramTrace logger = null;
        private IKeyManager keManager = null;
        /// <summary>
        /// This field is per handler instance. ProcessRequest fills it during registration, and
        /// SendResponse copies its Rijndael object onto the state.
        /// </summary>
        private DeviceInfo deviceInfo = new DeviceInfo();
        private string response = "HTTP/1.1 {0} - {1}\r\n\r\n";
        /// <summary>
        /// Static, so the public key string is built once per process and shared by all handler
        /// instances.
        /// </summary>
        private static string publicKey;

        #region Constructor

        public InternalAPIHandler(IProgramTrace logger, ConfigurationReader config, IKeyManager keManager)
        {
            LogHelper.LogVerboseInfo(true, logger);
            this.logger = logger;
            this.config = config;
            this.keManager = keManager;
            LogHelper.LogVerboseInfo(false, logger);
        }
        #endregion

        #region IRequestHandler Members

        public void ProcessRequest(object objState)
        {
            LogHelper.LogVerboseInfo(true, logger);
            StateObject state = (StateObject)objState;
            logger.Write(TraceLevel.Verbose, "", string.Format(Common.Constants.CLIENTINFO_FOR_LOGGING, state.DeviceID, state.RequestID) + ":" + "Handling internal api");

            // The URL is rebuilt from the Host header and resource path, so the match also works
            // when the first line carries only a relative path.
            if (state.browserRequest.RequestHeader.firstLine.Contains(Common.Constants.DummyDeviceClearUri)
                || ("http://" + state.browserRequest.RequestHeader["Host"] + state.browserRequest.RequestHeader.ResourcePath).Contains(Common.Constants.DummyDeviceClearUri))
            {
                string response = string.Format(Common.Constants.PublicKeyResponse, (int)HttpStatusCode.OK, Enum.GetName(typeof(HttpStatusCode), HttpStatusCode.OK), GetPublicKey());
                SendResponse(response, state, false);
            }
            else
            {
                string deviceID = Guid.NewGuid().ToString();
                // A new GUID is drawn until it is not already a registered device ID.
                while (ValidDeviceListWrapper.ValidDeviceIDList.ContainsKey(deviceID))
                {
                    deviceID = Guid.NewGuid().ToString();
                }

                // The encrypted key is taken from the raw buffer. This ASCII string is only used
                // to locate "session: ", and because ASCII maps one byte per character, its 9
                // characters put the key at byte sessionIndex + 9.
                string req = System.Text.Encoding.ASCII.GetString(state.clientEvent.Buffer, 0, state.TotalBytesReceived);
                state.ClientId = deviceID;
                int sessionIndex = req.IndexOf("session: ");
                int index = sessionIndex + 9;

                byte[] sessionKey = null;
                string sessionkeystr = state.browserRequest.RequestHeader["session"];

                // The key is used only if the header is present and enough bytes follow it. For
                // example, with the header at position 180, at least 189 + KeySize bytes must have
                // been received.
                if (sessionIndex > -1 && index + Common.Constants.KeySize <= state.TotalBytesReceived)
                {
                    byte[] sessionKeyEncrypted = new byte[Common.Constants.KeySize];
                    Array.Copy(state.clientEvent.Buffer, index, sessionKeyEncrypted, 0, Common.Constants.KeySize);

                    // decrypt session key with the proxy private key
                    sessionKey = ERGCryptography.RSADecrypt(sessionKeyEncrypted, true, keManager);
                }

                // Without a decrypted key the client gets 401 with an empty device ID.
                if (sessionKey != null)
                {
                    HttpResponseMessage userAuthResponse = new HttpResponseMessage(HttpStatusCode.OK); ;
                    // The ID was just checked to be unused, so a new DeviceInfo is normally
                    // created, with a Rijndael object derived from the session key. The else
                    // branch only refreshes the registration time.
                    ValidDeviceListWrapper.ValidDeviceIDList.TryGetValue(deviceID, out deviceInfo);
                    if (deviceInfo == null)
                    {
                        deviceInfo = new DeviceInfo();
                        deviceInfo.DeviceRegisterTime = DateTime.Now;
                        deviceInfo.IPRijndaelObj = ERGCryptography.GenerateRijndael(sessionKey);
                    }

                    else
                    {
                        deviceInfo.DeviceRegisterTime = DateTime.Now;
                    }

                    ValidDeviceListWrapper.AddOrUpdate(deviceID, deviceInfo, true);

                    SendResponseToClient(userAuthResponse, state, deviceID);

                }
                else
                {
                    HttpResponseMessage userAuthResponse = new HttpResponseMessage(HttpStatusCode.Unauthorized);
                    SendResponseToClient(userAuthResponse, state, string.Empty);
                }

            }
            LogHelper.LogVerboseInfo(false, logger);
        }

        #endregion

        #region Private methods

        private string GetPublicKey()
        {
            // The first call deserializes the key manager's RSA key XML and caches
            // Modulus;Exponent. Later calls return the cached string.
            if (publicKey == null)
            {
                string publicKeyXML = keManager.GetPublicKey(Common.Constants.KeyContainerName);
                // get the xml serializer for type RSAKeyValue
                XmlSerializer serializer = new XmlSerializer(typeof(RSAKeyValue));
                string key = string.Empty;

                using (StringReader sr = new StringReader(publicKeyXML))
                {
                    RSAKeyValue desrlzdObject = (RSAKeyValue)serializer.Deserialize(sr);
                    key = desrlzdObject.Modulus + ";" + desrlzdObject.Exponent;

                }
                publicKey = key;
                return key;
            }
            else
            {
                return publicKey;
            }
        }

        /// <summary>
        /// Write the response for user query
        /// </summary>
        /// <param name="userAuthResponse">HttpResponseMessage object for User Authentication</param>
        /// <param name="state">Current State object for the scoket</param>
        /// <param name="key">Device id assigned to the client</param>
        public void SendResponseToClient(HttpResponseMessage userAuthResponse, StateObject state, string key)
        {
            LogHelper.LogVerboseInfo(true, logger);
            // The numeric status and its enum name fill PublicKeyResponse, with the device ID or
            // an empty string as the key value. For example, Unauthorized gives 401 and
            // "Unauthorized".
            string response = string.Format(Common.Constants.PublicKeyResponse, (int)userAuthResponse.StatusCode, Enum.GetName(typeof(HttpStatusCode), userAuthResponse.StatusCode), key);
            SendResponse(response, state, false);
            LogHelper.LogVerboseInfo(false, logger);
        }

        private void SendResponse(string response, StateObject state, bool encript = true)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger, state);
                byte[] responseContent = Encoding.ASCII.GetBytes(response);
                // ASCII uses one byte per character, so count equals responseContent.Length unless
                // encryption replaces both.
                int count = Encoding.ASCII.GetByteCount(response);
                logger.Write(TraceLevel.Verbose, "", state.RequestID + ":" + response);
                if (config.Encryption)
                {
                    if (encript)
                        responseContent = ERGCryptography.Encrypt(state.serverEvent.Buffer, state.IPRijndael, count, out count);
                }
                // The state's cipher is switched to the deviceInfo field's Rijndael only after the
                // response bytes are prepared, so this response is not encrypted with it.
                state.IPRijndael = deviceInfo.IPRijndaelObj;
                Buffer.BlockCopy(responseContent, 0, state.serverEvent.Buffer, 0, responseContent.Length);
                state.serverEvent.SetBuffer(0, count);
                // EndSend disposes the state once the response is out, so the connection ends
                // after answering.
                state.clientSocket.SendAsync(state.serverEvent, new EventHandler<SocketAsyncEventArgs>(EndSend), state, true);
            }
            catch (Exception ex)
            {
                logger.Write(TraceLevel.Exception, string.Empty, ex.GetMessageForException());
            }
            LogHelper.LogVerboseInfo(false, logger, state);
        }

        private void EndSend(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger);
                StateObject state = (StateObject)args.UserToken;
                LogHelper.LogVerboseInfo(true, logger, state);
                try
                {
                    if (state != null && state.clientSocket != null)
                        LogHelper.LogVerboseInfo(false, logger, state);
                    state.Dispose();
                    state = null;
                }
                catch (Exception exp)
                {
                    try
                    {
                        logger.Write(TraceLevel.Exception, string.Empty, string.Format(Common.Constants.CLIENTINFO_FOR_LOGGING, state.DeviceID, state.RequestID) + exp.GetMessageForException());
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

        #endregion


    }
}
