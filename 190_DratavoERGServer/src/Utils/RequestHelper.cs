/*
 * Prepares proxied browser requests. It splits the Host header into a name and a port, and
 * resolves the target name, or the configured external proxy's name, to IP addresses
 * asynchronously. The addresses go to a caller-supplied callback together with the request state.
 * It also rewrites the request's resource path to absolute or path-only form, depending on whether
 * an external proxy is enabled. Requests are classified as internal calls by substring matches of
 * URI constants against the request line or a rebuilt URL. PrepareRequest checks the private
 * classifiers before it changes the path, and ResolveHost relies on GetHostInformation for
 * parsing.
 */
using System;
using System.Text;
using Dratavo.Diagnostics;
using Dratavo.ERG.Common;
using Dratavo.ERG.Entities;
using Dratavo.ERG.Server.Configuration;
using Dratavo.ERG.Server.Server;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net;

namespace Dratavo.ERG.Server.Utils
{
    public class RequestHelper
    {
        IProgramTrace logger;
        /// <summary>
        /// Taken from the shared configuration singleton when the helper is constructed; it
        /// supplies the external-proxy switch and proxy name.
        /// </summary>
        ConfigurationReader configuration = ConfigurationReader.GetInstance();
        public RequestHelper(IProgramTrace logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// This method is used to get the destination host name and destination host port
        /// from the request "host" header.
        /// </summary>
        public bool GetHostInformation(string host, int securePort, out string hostname, out int hostport)
        {
            // Success returns true; on failure both outputs are empty name and port 0. For example
            // "example.com:8443" gives ("example.com", 8443), and "example.com" gives port 80 when
            // securePort is 0 or securePort otherwise. A null host throws on Contains inside the
            // try and so returns false.
            LogHelper.LogVerboseInfo(true, logger, null);
            if (host == "about" || host == "about:blank")
            {
                hostname = string.Empty;
                hostport = 0;
                return false;
            }
            try
            {
                if (host.Contains(":"))
                {
                    string[] hostInfo = host.Split(new char[] { ':' });
                    hostname = hostInfo[0];
                    // A non-numeric port such as "example.com:abc" makes int.Parse throw, which
                    // the catch below turns into a false result.
                    hostport = int.Parse(hostInfo[1]);
                }
                else
                {
                    hostname = host;
                    // A securePort of 0 means the request carried no secure port, so plain HTTP's
                    // default port is assumed.
                    if (securePort == 0)
                    {
                        hostport = 80;
                    }
                    else
                    {
                        hostport = securePort;
                    }
                }
            }
            catch (Exception e)
            {
                logger.Write(TraceLevel.Error, string.Empty, ExtensionHelper.GetMessageForException(e));
                hostname = string.Empty;
                hostport = 0;
                LogHelper.LogVerboseInfo(false, logger, null);
                return false;
            }
            LogHelper.LogVerboseInfo(false, logger, null);
            return true;
        }

        /// <summary>
        /// This method is used to resolve the host
        /// </summary>
        public void ResolveHost(RequestHeader frame, dnsResolveCallback callback, StateObject state)
        {
            // Parses the Host header, then starts a DNS lookup and returns before it finishes.
            // When parsing fails it returns without calling the callback and without disposing the
            // state.
            LogHelper.LogVerboseInfo(true, logger, state);
            try
            {
                string hostName = "";
                int port = 0;
                string host = frame["Host"];
                int securePort =frame.SecurePort;

                

                bool testRes = GetHostInformation(host, securePort, out hostName, out port);
                if (!testRes)
                {
                    LogHelper.LogVerboseInfo(true, logger, null);
                    return;
                }

                // With an external proxy the callback receives the proxy server's addresses
                // instead of the requested host's addresses.
                if (configuration.IsExternalProxyEnabled)
                {
                    hostName = configuration.ExternalProxyServerName;
                }               

                Task < System.Net.IPAddress[] > hostEntryTask = System.Net.Dns.GetHostAddressesAsync(hostName);

                // Runs after the lookup completes. Reading x.Result rethrows a lookup failure, so
                // a failed lookup and an exception thrown by the callback are both logged and the
                // state is disposed.
                hostEntryTask.ContinueWith(x =>
                {
                    try
                    {
                        try
                        {
                            callback(x.Result, state);
                        }
                        catch (Exception e)
                        {
                            logger.Write(TraceLevel.Error, string.Empty, ExtensionHelper.GetMessageForException(e));
                            state.Dispose();
                        }
                    }
                    catch { }
                });
            }
            catch (Exception e)
            {
                // Synchronous failures are logged with the device and request ids and then the
                // state is disposed. The inner try keeps a logging failure from skipping disposal.
                try
                {
                    logger.Write(TraceLevel.Error, "", string.Format(Dratavo.ERG.Common.Constants.CLIENTINFO_FOR_LOGGING,
                        state.DeviceID,
                        state.RequestID) + ExtensionHelper.GetMessageForException(e));
                }
                catch { }
                state.Dispose();
            }
            LogHelper.LogVerboseInfo(false, logger, state);
        }

        /// <summary>
        /// This method is used to prepare the request , this will check if this is a
        /// connect request and also handles if this is a cross protocol request eg: http to https etc.
        /// </summary>
        public void PrepareRequest(RequestHeader header, bool forceUtf8)
        {
            try
            {
                LogHelper.LogVerboseInfo(true, logger, null);
                // The Host header up to its first colon, used for the second strip when the header
                // carries a port that the path does not.
                string hostName = header["Host"].Split(new char[] { ':' })[0];
                string originalResourcePath = header.ResourcePath;

                string prefix = "http://" + header["Host"].Trim();

                if (configuration.IsExternalProxyEnabled)
                {
                    if (!IsInternalAPICall(header))
                    {
                        if (!IsInternalAuthCall(header) && !header.ResourcePath.StartsWith(prefix) && (header.FrameKind1 != FrameKind.CONNECT))
                        {
                            header.ResourcePath = "http://" + header["Host"].Trim() + header.ResourcePath;
                        }
                    }
                }
                else
                {
                    if (header.ResourcePath.StartsWith(prefix))
                    {
                        header.ResourcePath = ExtensionHelper.ReplaceFirst(
                            header.ResourcePath,
                            "http://" + header["Host"].Trim(), "");
                    }

                    if (originalResourcePath.Equals(header.ResourcePath)
                        && header.ResourcePath.StartsWith("http://" + hostName))
                    {
                        header.ResourcePath = ExtensionHelper.ReplaceFirst(
                            header.ResourcePath,
                            "http://" + hostName, "");
                    }
                }
                // Request UTF-8 encoding when it is forced by the caller.
                if (forceUtf8)
                {
                    header["Accept-Encoding"] = "utf-8";
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so the header can be left partly rewritten.
                logger.Write(TraceLevel.Error, string.Empty, ExtensionHelper.GetMessageForException(e));
            }
            LogHelper.LogVerboseInfo(false, logger, null);
        }

        /// <summary>
        /// This method is used to check if the request is destined to communicator.
        /// </summary>
        public bool InternalAuthCall(StateObject state)
        {
            // Applies the private auth-URI check to the header of the state's browser request,
            // with verbose entry and exit logging around it.
            LogHelper.LogVerboseInfo(true, logger, state);

            bool isInternalAuthCall = IsInternalAuthCall(state.browserRequest.RequestHeader);

            LogHelper.LogVerboseInfo(false, logger, state);
            return isInternalAuthCall;
        }

        /// <summary>
        /// This method is used to check if the request is going to ERG Dummy.
        /// </summary>
        public bool InternalAPICall(StateObject state)
        {
            // Applies the private API-URI check to the header of the state's browser request, with
            // verbose entry and exit logging around it.
            LogHelper.LogVerboseInfo(true, logger, state);

            bool isInternalAPICall = IsInternalAPICall(state.browserRequest.RequestHeader);
            LogHelper.LogVerboseInfo(false, logger, state);
            return isInternalAPICall;
        }

        public bool InternalMemSyncGetAll(RequestHeader requestHeader)
        {
            // Unlike the private checks, the three sync checks match only the raw first line, not
            // a rebuilt URL.
            LogHelper.LogVerboseInfo(true, logger, null);
            bool isInternalAPICall = false;
            if (requestHeader.firstLine.Contains(Dratavo.ERG.Common.Constants.DummyServerSyncGetAllUri))
            {
                isInternalAPICall = true;
            }
            LogHelper.LogVerboseInfo(false, logger, null);
            return isInternalAPICall;
        }

        public bool InternalMemSyncAdd(RequestHeader requestHeader)
        {
            LogHelper.LogVerboseInfo(true, logger, null);
            bool isInternalAPICall = false;
            if (requestHeader.firstLine.Contains(Dratavo.ERG.Common.Constants.DummyServerSyncAddUri))
            {
                isInternalAPICall = true;
            }
            LogHelper.LogVerboseInfo(false, logger, null);
            return isInternalAPICall;
        }

        public bool InternalMemSyncRemove(RequestHeader requestHeader)
        {
            LogHelper.LogVerboseInfo(true, logger, null);
            bool isInternalAPICall = false;
            if (requestHeader.firstLine.Contains(Dratavo.ERG.Common.Constants.DummyServerSyncRemoveUri))
            {
                isInternalAPICall = true;
            }
            LogHelper.LogVerboseInfo(false, logger, null);
            return isInternalAPICall;
        }

        private bool IsInternalAPICall(RequestHeader header)
        {
            bool isInternalAPICall = false;

            if (header.firstLine.Contains(Dratavo.ERG.Common.Constants.DummyDeviceSyncUri)
                || ("http://" + header["Host"] + header.ResourcePath).Contains(Dratavo.ERG.Common.Constants.DummyDeviceSyncUri)
                || header.firstLine.Contains(Dratavo.ERG.Common.Constants.DummyDeviceClearUri)
                || ("http://" + header["Host"] + header.ResourcePath).Contains(Dratavo.ERG.Common.Constants.DummyDeviceClearUri)
                )
            {
                isInternalAPICall = true;
            }
            return isInternalAPICall;
        }

        private bool IsInternalAuthCall(RequestHeader header)
        {
            // Uses the same two-form substring match as the API check, against the authentication
            // URI and the device-info URI.
            bool isInternalAuthCall = false;

            if (header.firstLine.Contains(Dratavo.ERG.Common.Constants.DummyMobiControlAuthenticationUri)
                 || header.firstLine.Contains(Dratavo.ERG.Common.Constants.DummyMobiControlDeviceInfoUri)
                 || ("http://" + header["Host"] + header.ResourcePath).Contains(Dratavo.ERG.Common.Constants.DummyMobiControlAuthenticationUri)
                 || ("http://" + header["Host"] + header.ResourcePath).Contains(Dratavo.ERG.Common.Constants.DummyMobiControlDeviceInfoUri)
                )
            {
                isInternalAuthCall = true;
            }
            return isInternalAuthCall;
        }
    }
}
