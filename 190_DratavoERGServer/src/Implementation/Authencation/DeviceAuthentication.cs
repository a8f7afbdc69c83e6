/*
 * Checks a device against the MobiControl device-info endpoint using a bearer token, and defines
 * the JSON shape of the compliance items that come back. VerifyDevice builds the URL from
 * configuration and the state's device ID, stores the request on the state, optionally routes it
 * through an external proxy, and hands whatever response it gets to the caller's callback together
 * with the state. Configuration and logger come from their shared singletons rather than from the
 * caller.
 */
using Dratavo.Diagnostics;using Dratavo.ERG.Entities;using Dratavo.ERG.Infrastructure.Authentication;using Dratavo.ERG.Server.Configuration;using Dratavo.ERG.Server.RequestHandlers;using Dratavo.ERG.Server.Server;using Dratavo.ERG.Server.Utils;using System;using System.Collections.Generic;using System.Linq;using System.Net;using System.Runtime.Serialization;

namespace Dratavo.ERG.Server.Implementation.Authencation
{
    public class DeviceAuthentication : IDeviceAuthentication
    {
        private ConfigurationReader config;

        /// <summary>
        /// variable to log the records
        /// </summary>
        private Dratavo.Diagnostics.IProgramTrace logger;
        private StateObject state;
        /// <summary>
        /// constructor for the authentication
        /// </summary>
        /// <param name="state"></param>
        public DeviceAuthentication(StateObject state)
        {
            LogHelper.LogVerboseInfo(true, logger, null);
            config = ConfigurationReader.GetInstance();
            this.logger = ProgramTrace.GetInstance(config);
            this.state = state;
            LogHelper.LogVerboseInfo(false, logger, null);
        }

        /// <summary>
        /// for device verification and token validation
        /// </summary>
        /// <param name="token"></param>
        /// <param name="callback"></param>
        public void VerifyDevice(string token, authCallBack callback)
        {
            // The device-info setting is used as a format string: {0} receives the MobiControl
            // server and {1} the state's DeviceID.
            logger.Write(TraceLevel.Info, string.Empty, "device call url: " + string.Format(config.MobiControlDeviceInfoUri, config.MobiControlServer, state.DeviceID));
            var request = (HttpWebRequest)WebRequest.Create(string.Format(config.MobiControlDeviceInfoUri, config.MobiControlServer, state.DeviceID));
            request.Headers.Add("Authorization", "Bearer " + token);
            state.request = request;
            if (config.IsExternalProxyEnabled)
            {
                // The proxy port setting must parse as an integer, because ConfigurationReader
                // ends the process when it does not.
                var proxy = new WebProxy(config.ExternalProxyServerName, config.ExternalProxyServerPort);
                if (config.IsProxyAuthenticationEnabled)
                {
                    proxy.Credentials = new NetworkCredential(config.GetProxyAuthUsername, config.GetProxyAuthPassword);
                }

                request.Proxy = proxy;
            }

            request.GetResponseAsync().ContinueWith(x =>
            {
                try
                {
                    WebResponse response = null;
                    try
                    {
                        if (x.IsFaulted)
                        {
                            // An HTTP error status faults the task with a WebException that still
                            // carries the server's response, so the callback also sees error
                            // responses such as 401 or 404. If the fault is not a WebException,
                            // the cast throws and the callback is called with a null response
                            // instead.
                            response = ((WebException)x.Exception.InnerExceptions[0]).Response;
                        }
                        else
                        {
                            response = x.Result;
                        }
                        callback(response, state);
                    }
                    catch
                    {
                        callback(null, state);
                    }
                }
                catch { }
            });
        }
    }

    /// <summary>
    /// Deserialization target for the device response: a list of compliance items, each holding a
    /// type name and a boolean value.
    /// </summary>
    public class JsonWebDeviceResponse
    {
        public List<ComplianceItem> ComplianceItems { get; set; }
        public JsonWebDeviceResponse()
        {
        }
    }
    public class ComplianceItem
    {
        public string ComplianceType { get; set; }
        public bool ComplianceValue { get; set; }

        public ComplianceItem()
        {
        }
    }
}
