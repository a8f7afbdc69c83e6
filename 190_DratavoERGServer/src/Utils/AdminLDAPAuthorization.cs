/*
 * Fetches an admin access token by authenticating the configured LDAP user, and keeps the result
 * in static state shared by all instances. AuthorizeAdminLDAPUser builds the credentials from
 * ConfigurationReader and starts LDAPAuthentication with ResponseCallBack as the completion
 * handler. On an OK response the body is read asynchronously, and ResponseCallBackHandling
 * deserializes it into the static token, LastUpdated and TokenExpirationTimeInSec. Counter is
 * incremented once per attempt and decremented on the success path and on each failure path
 * handled here, so it tracks attempts still in flight.
 */
using Newtonsoft.Json;
using Dratavo.Diagnostics;
using Dratavo.ERG.Common;
using Dratavo.ERG.Entities;
using Dratavo.ERG.Server.Configuration;
using Dratavo.ERG.Server.Implementation.Authencation;
using Dratavo.ERG.Server.Server;
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Dratavo.ERG.Server.Utils
{
    public class AdminLDAPAuthorization
    {
        /// <summary>
        /// Volatile so that a token written on the callback thread is seen by other threads reading
        /// Token.
        /// </summary>
        private static volatile string token = string.Empty;
        private ConfigurationReader config;
        private IProgramTrace logger;
        private int tokenExpiredTime = 0;
        public static volatile int Counter = 0;
        public static object LockObj = new object();
        public static DateTime LastUpdated = DateTime.MinValue;
        private bool mainCall = false;
        private static UserDetails adminUser;

        /// <summary>
        /// Holds 1 until a token arrives, then the expires_in value of the latest token, e.g. 3600.
        /// </summary>
        public static int TokenExpirationTimeInSec = 1;

        public AdminLDAPAuthorization(IProgramTrace logger, ConfigurationReader config)
        {
            this.logger = logger;
            this.config = config;
        }

        /// <summary>
        /// Thread Safe Shared Token
        /// </summary>
        public static string Token
        {
            get { return token; }
        }

        public static UserDetails AdminUser
        {
            get { return adminUser; }
        }

        /// <summary>
        /// Used for Fetching Admin Tokens
        /// </summary>
        public void AuthorizeAdminLDAPUser(bool mainCall)
        {
            LogHelper.LogVerboseInfo(true, logger, null);
            try
            {
                logger.Write(TraceLevel.Info, string.Empty, "Requesting for Admin token");
                Interlocked.Increment(ref Counter);
                this.mainCall = mainCall;
                UserDetails user = new UserDetails();
                user.ClientId = config.ClientId;
                user.SecretId = config.SecretId;
                user.UserId = config.LDAPUser;
                user.Password = config.LDAPUserPass;
                // Stored before authentication runs, so AdminUser reflects the configured
                // credentials even when the attempt fails.
                adminUser = user;

                LDAPAuthentication ldapObj = new LDAPAuthentication(user, logger, config);
                // The parameterless StateObject takes no pooled buffer and generates no RequestID;
                // the two flags mark it as an internal admin-token call.
                StateObject state = new StateObject();
                state.InternalAuthCall = true;
                state.AdminTokenRequest = true;
                ldapObj.AuthenticateUser(state, ResponseCallBack, true);
            }
            catch (Exception ex)
            {
                Interlocked.Decrement(ref Counter);
                logger.Write(TraceLevel.Error, string.Empty, ex.GetMessageForException());
            }
            LogHelper.LogVerboseInfo(false, logger, null);
        }

        /// <summary>
        /// Thread safe token get method
        /// </summary>
        private void ResponseCallBack(WebResponse result, object stateObj)
        {
            LogHelper.LogVerboseInfo(true, logger, null);
            try
            {
                StateObject state = (StateObject)stateObj;
                HttpWebResponse response = (HttpWebResponse)result;
                // Any status other than OK ends the attempt here, decrementing Counter and leaving
                // the current token unchanged.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Get the response stream and read it for the JSON text
                    Stream receiveStream = response.GetResponseStream();
                    StreamReader readStream = new StreamReader(receiveStream);
                    //Receive the token
                    readStream.ReadToEndAsync().ContinueWith(x =>
                    {
                        try
                        {
                            ResponseCallBackHandling(x.Result, state);
                        }
                        catch
                        {
                            // x.Result rethrows when the asynchronous read failed, and this
                            // handler ends the attempt in that case.
                            Interlocked.Decrement(ref Counter);
                        }
                        finally
                        {
                            readStream.Dispose();
                        }
                    });
                }
                else
                {
                    Interlocked.Decrement(ref Counter);
                }
            }
            catch (Exception ex)
            {
                Interlocked.Decrement(ref Counter);
                logger.Write(TraceLevel.Error, string.Empty, "Admin Authentication failed");
                logger.Write(TraceLevel.Error, string.Empty, ex.GetMessageForException());
            }
            LogHelper.LogVerboseInfo(false, logger, null);
        }

        private void ResponseCallBackHandling(string result, StateObject state)
        {
            try
            {
                try
                {
                    // Ignoring missing members lets the token JSON carry fields that
                    // WebTokenJsonResponse does not declare without throwing.
                    JsonSerializerSettings settings = new JsonSerializerSettings()
                    {
                        NullValueHandling = NullValueHandling.Ignore,//This is for not handling null values
                        MissingMemberHandling = MissingMemberHandling.Ignore
                    };

                    // Only a WebException reaches the inner handler. Any other exception, such as
                    // a null result from an empty body, is handled by the outer one, which also
                    // decrements Counter and logs it.
                    WebTokenJsonResponse newToken = JsonConvert.DeserializeObject<WebTokenJsonResponse>(result, settings);
                    // The previous token is replaced only after the JSON parses into an object; a
                    // failed parse leaves the old token, timestamp and expiry in place.
                    token = newToken.access_token;
                    logger.Write(TraceLevel.Info, string.Empty, "New Admin token received");
                    LastUpdated = DateTime.Now;
                    TokenExpirationTimeInSec = newToken.expires_in;
                    // Decremented last, after the token and its timing values are stored.
                    Interlocked.Decrement(ref Counter);
                }
                catch (WebException webEx)
                {
                    Interlocked.Decrement(ref Counter);
                    logger.Write(TraceLevel.Error, string.Empty, "Admin Authentication failed");
                    logger.Write(TraceLevel.Error, string.Empty, webEx.GetMessageForException());
                }
            }
            catch (Exception ex)
            {
                Interlocked.Decrement(ref Counter);
                logger.Write(TraceLevel.Error, string.Empty, "Admin Authentication failed");
                logger.Write(TraceLevel.Error, string.Empty, ex.GetMessageForException());
            }
        }
    }
}
