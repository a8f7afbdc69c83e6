/*
 * Obtains a token from the MobiControl authentication endpoint for a user through a chain of
 * asynchronous steps. AuthenticateUser builds a POST with a Basic header from the user's client ID
 * and secret and stores it on the state; GetRequestStream writes the form-encoded user ID and
 * password into the body; DoAction reads the response and passes it to the caller's callback. A
 * failure at any step goes to FailureCallBack, which logs it, adjusts the admin counter and
 * disposes the state, so the callback is not called on those paths.
 */
using Dratavo.Diagnostics;using Dratavo.ERG.Common;using Dratavo.ERG.Entities;using Dratavo.ERG.Infrastructure;using Dratavo.ERG.Server.Server;using Dratavo.ERG.Server.Utils;using System;using System.Collections.Generic;using System.Globalization;using System.IO;using System.Linq;using System.Net;using System.Net.Http.Headers;using System.Text;using System.Threading;using System.Threading.Tasks;

namespace Dratavo.ERG.Server.Implementation.Authencation
{
    public class LDAPAuthentication
    {
        IConfigurationReader config;

        /// <summary>
        /// variable to log the records
        /// </summary>
        private IProgramTrace logger;

        /// <summary>
        /// variable to store username and password
        /// </summary>
        private UserDetails user;
        string token = string.Empty;
        /// <summary>
        /// constructor for the authentication
        /// </summary>
        /// <param name="user"></param>
        /// <param name="logger"></param>
        /// <param name="config"></param>
        public LDAPAuthentication(UserDetails user, IProgramTrace logger, IConfigurationReader config)
        {
            LogHelper.LogVerboseInfo(true, logger, null);
            this.config = config;
            this.logger = logger;
            this.user = user;
            LogHelper.LogVerboseInfo(false, logger, null);
        }

        /// <summary>
        /// To authenticat with LDAP Server or to get Directory access token
        /// </summary>
        /// <param name="state"></param>
        /// <param name="callback"></param>
        /// <param name="isAdminAuthorization"></param>
        public void AuthenticateUser(StateObject state, authCallBack callback, bool isAdminAuthorization)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger, null);
                // Credentials are "clientId:secretId" encoded as ASCII then Base64; for client "a"
                // and secret "b" the header becomes "Basic YTpi".
                string authCreds = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", user.ClientId, user.SecretId);
                var authValue = Convert.ToBase64String(Encoding.ASCII.GetBytes(authCreds));

                var authenticationHeaderValue = new AuthenticationHeaderValue("Basic", authValue);
                // The authentication URI comes from ConfigurationReader as the configured format
                // string with the MobiControl server filled in.
                var request = (HttpWebRequest)WebRequest.Create(config.MobiControlAuthenticationUri);

                if (config.IsExternalProxyEnabled)
                {
                    var proxy = new WebProxy(config.ExternalProxyServerName, config.ExternalProxyServerPort);
                    if (config.IsProxyAuthenticationEnabled)
                    {
                        proxy.Credentials = new NetworkCredential(config.GetProxyAuthUsername, config.GetProxyAuthPassword);
                    }

                    request.Proxy = proxy;
                }

                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.Headers.Add("Authorization", "Basic" + " " + authValue); ;
                state.request = request;

                try
                {
                    // Getting the request stream is the first asynchronous step; a fault here goes
                    // straight to FailureCallBack, and only a successful stream moves on to the
                    // body write.
                    request.GetRequestStreamAsync().ContinueWith(x =>
                    {
                        try
                        {
                            if (x.IsFaulted)
                            {
                                FailureCallBack(x.Exception, state);
                            }
                            else
                            {
                                GetRequestStream(x.Result, state, callback, isAdminAuthorization);

                            }
                        }
                        catch (Exception ex)
                        {
                            FailureCallBack(ex, state);
                        }
                    });

                }

                //catching the exceptions
                catch (Exception ex)
                {
                    // The outer catches handle synchronous throws from building the request or
                    // starting the asynchronous call; exceptions inside continuations are caught
                    // by their own handlers.
                    FailureCallBack(ex, state);
                }

                LogHelper.LogVerboseInfo(false, logger, null);
            }
            catch (Exception ex)
            {
                FailureCallBack(ex, state);

            }
        }

        /// <summary>
        /// to get response after getting request.
        /// </summary>
        /// <param name="stream"></param>
        private void GetRequestStream(Stream stream, StateObject state, authCallBack callback, bool isAdminAuthorization)
        {
            try
            {
                var requestStream = stream;
                // Disposing the writer also closes the request stream. That happens once the
                // asynchronous write below has finished.
                var streamWriter = new StreamWriter(requestStream);
                {
                    // User ID and password are URL-encoded before going into the form template, so
                    // characters such as & or = in a password cannot split the form body. Admin
                    // requests use a separate template from Constants with the same two arguments.
                    var postParameter = string.Format(Constants.LDAPPostContent, WebUtility.UrlEncode(user.UserId), WebUtility.UrlEncode(user.Password));

                    if (isAdminAuthorization)
                        postParameter = string.Format(Constants.LDAPPostContentForAdmin, WebUtility.UrlEncode(user.UserId), WebUtility.UrlEncode(user.Password));

                    var buffer = Encoding.UTF8.GetBytes(postParameter);
                    // The bytes are written straight to the request stream, not through the
                    // writer, so the writer only serves to close the stream when disposed.
                    requestStream.WriteAsync(buffer, 0, buffer.Length).ContinueWith(x =>
                    {
                        try
                        {
                            if (x.IsFaulted)
                            {
                                FailureCallBack(x.Exception, state);
                            }
                            else
                            {
                                // Closing the body here, after the write has finished and before
                                // the response is requested, completes the request that DoAction
                                // then sends.
                                streamWriter.Dispose();
                                DoAction(state, callback);
                            }
                        }
                        catch (Exception ex)
                        {
                            FailureCallBack(ex, state);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                FailureCallBack(ex, state);
            }

        }

        private void DoAction(StateObject state, authCallBack callback)
        {
            // Uses the request stored on the state in AuthenticateUser, so it must not run before
            // that assignment.
            state.request.GetResponseAsync().ContinueWith(x =>
            {
                try
                {
                    WebResponse response = null;
                    if (x.IsFaulted)
                    {
                        // As in device verification, a WebException carries the error response so
                        // the callback sees non-success statuses; a fault of any other kind fails
                        // the cast and goes to FailureCallBack.
                        response = ((WebException)x.Exception.InnerExceptions[0]).Response;
                    }
                    else
                    {
                        response = x.Result;
                    }
                    callback(response, state);
                }
                catch (Exception ex)
                {
                    FailureCallBack(ex, state);
                }
            });
        }

        /// <summary>
        /// in case of failure of call 
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="state"></param>
        private void FailureCallBack(Exception ex, StateObject state)
        {
            try
            {
                if (ex != null)
                {
                    logger.Write(TraceLevel.Error, string.Empty, user.DeviceId + " " + ex.GetMessageForException());
                }
                this.token = string.Empty;
                if(state.AdminTokenRequest)
                {
                    // For an admin token request, each failure that reaches here lowers the shared
                    // AdminLDAPAuthorization counter by one, atomically.
                    Interlocked.Decrement(ref AdminLDAPAuthorization.Counter);
                }
                // The state is disposed on failure, so neither the callback nor later code gets to
                // use it.
                state.Dispose();
                LogHelper.LogVerboseInfo(false, logger, null);
            }
            catch
            {

            }
        }
    }
}
