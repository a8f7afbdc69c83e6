/*
 * Keeps this server's copy of the device list in step with the other proxy servers. The static
 * Init reads the peer addresses from a file and stores the configuration and logger that the
 * instance methods use, so it must run first. The instance methods either fetch the full list from
 * one peer or post single additions and removals to every peer's sync port over HTTP. The three
 * update methods return early when no peers are known, and they log failures rather than throw
 * them.
 */
using Dratavo.ERG.Entities;
using Dratavo.ERG.Infrastructure;
using Dratavo.ERG.Server.Configuration;
using Dratavo.ERG.Server.HTTPHelper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Dratavo.ERG.Server.Implementation;
using Newtonsoft.Json;
using Dratavo.ERG.Server.Server;
using Dratavo.Diagnostics;
using Dratavo.ERG.Common;

namespace Dratavo.ERG.Server.MemorySync
{
    public class DeviceServerProcessor
    {
        /// <summary>
        /// It will be set to true if  and only if the list contains at least 1 address.
        /// </summary>
        public static bool LoadBalancerActivated { get { return IPAddressList != null && IPAddressList.Any(); } }

        /// <summary>
        /// List of ip address of the servers
        /// </summary>
        static List<string> IPAddressList;

        /// <summary>
        /// Set by Init and shared by all instances; null until Init runs.
        /// </summary>
        static IConfigurationReader configuration;

        static IProgramTrace logger;
        
        #region Constructor
        public DeviceServerProcessor()
        {
        }
        #endregion

        /// <summary>
        /// intialize the list of  other proxy servers and global variables
        /// </summary>
        /// <param name="config">configuration object</param>
        /// <param name="loggerObj">Logger object</param>
        public static void Init(IConfigurationReader config, IProgramTrace loggerObj)
        {
            try
            {
                configuration = config;
                logger = loggerObj;
                // The list is replaced on each call, so a missing or empty file leaves no peers
                // and turns load balancing off.
                IPAddressList = new List<string>();
                //Fetch the proxy IP's reading the files
                string filePath = config.ServerDetailFilePath;
                //If file exists open and read the IP's
                if (File.Exists(filePath))
                {
                    string content = string.Empty;
                    using (StreamReader sr = new StreamReader(filePath))
                    {
                        content = sr.ReadToEnd();
                    }
                    if (!string.IsNullOrWhiteSpace(content))
                    {
                        string[] ipAddresses = content.Split(',');
                        // Entries are trimmed and the server's own configured address is dropped.
                        // With file text "A, B ,C" and own address B, the list becomes A and C.
                        IPAddressList = ipAddresses.Select(x => x.Trim()).Where(x => x != config.IpAddress).ToList();
                    }

                    logger.Write(TraceLevel.Info, "", "Other Proxy addresses found : " + String.Join(",", IPAddressList));
                }
            }
            catch(Exception ex)
            {
                logger.Write(TraceLevel.Error, "", ex.GetMessageForException());
            }
        }

        /// <summary>
        /// Asks only the first peer for its complete list. ProcessCompleteDeviceList merges the
        /// reply and LogHttpException handles errors. A given client is used as is; otherwise one
        /// is built for that peer.
        /// </summary>
        public void UpdateListFromAnotherServer(IHttpClient client)
        {
            try
            {
                if (!LoadBalancerActivated)
                {
                    return;
                }
                var proxyAddress = GetUriFromAdressAndprot(IPAddressList.FirstOrDefault(), configuration.DevicIDSyncPort);

                if (client == null)
                {
                    client = new HttpClientERG(GetHttpClient(proxyAddress));
                }
                HTTPHelper.HttpHelper httpHelper = new HTTPHelper.HttpHelper();
                httpHelper.Get(Constants.SERVER_DATA_SYNC_GETALL, client, proxyAddress, ProcessCompleteDeviceList, LogHttpException);
            }
            catch (Exception ex)
            {
                logger.Write(TraceLevel.Error, "", ex.GetMessageForException());
            }
        }

        /// <summary>
        /// Updates the list to be stored in memory on all the other servers
        /// This should be done when a new device is being added when that device id
        /// is requested for the first time to one of the proxy servers
        /// </summary>
        /// <param name="guid">id of the device</param>
        /// <param name="obj">object cotaining the device id</param>
        public void UpdateAllServersAfterAdd(string guid, DeviceInfo obj, IHttpClient client)
        {
            try
            {
                if (!LoadBalancerActivated)
                {
                    return;
                }
                // Sends a one-entry dictionary keyed by guid, holding the same three fields the
                // get-all reply carries.
                var deviceData = new DeviceData() { DeviceID = obj.DeviceID, DeviceRegisterTime = obj.DeviceRegisterTime, key = obj.IPRijndaelObj.Key };
                var deviceList = new ConcurrentDictionary<string, DeviceData>();
                deviceList.AddOrUpdate(guid, deviceData, (key, oldValue) => deviceData);
                foreach (var address in IPAddressList)
                {
                    var proxyAddress = GetUriFromAdressAndprot(address, configuration.DevicIDSyncPort);
                    logger.Write(TraceLevel.Info, "", string.Format("Sending device id details : {0} to add object to Server {1}", guid, proxyAddress.AbsoluteUri));
                    // A passed-in client is reused for every peer; otherwise each peer gets its
                    // own. All peers share one try block, so an exception for one peer skips the
                    // rest.
                    IHttpClient peerClient = client ?? new HttpClientERG(GetHttpClient(proxyAddress));
                    HTTPHelper.HttpHelper httpHelper = new HTTPHelper.HttpHelper();
                    httpHelper.Post(Constants.SERVER_DATA_SYNC_ADD, deviceList, peerClient, proxyAddress, null, LogHttpException);
                }
            }
            catch (Exception ex)
            {
                logger.Write(TraceLevel.Error, "", ex.GetMessageForException());
            }
        }

        /// <summary>
        /// Updates the list to be stored in memory on all the other servers
        /// This should be done when a new device is being removed when that device id 
        /// has expired
        /// </summary>
        /// <param name="deviceId">id to be removed</param>
        public void UpdateAllServersAfterRemove(string deviceId, IHttpClient client)
        {
            try
            {
                if (!LoadBalancerActivated)
                {
                    return;
                }
                foreach (var address in IPAddressList)
                {
                    var proxyAddress = GetUriFromAdressAndprot(address, configuration.DevicIDSyncPort);
                    logger.Write(TraceLevel.Info, "", string.Format("Sending device id details : {0} to remove object from Server {1}", deviceId, proxyAddress.AbsoluteUri));
                    IHttpClient peerClient = client ?? new HttpClientERG(GetHttpClient(proxyAddress));
                    HTTPHelper.HttpHelper httpHelper = new HTTPHelper.HttpHelper();
                    // The device id string itself is the posted content.
                    httpHelper.Post(Constants.SERVER_DATA_SYNC_REMOVE, deviceId, peerClient, proxyAddress, null, LogHttpException);
                }
            }
            catch (Exception ex)
            {
                logger.Write(TraceLevel.Error, "", ex.GetMessageForException());
            }
        }

        private Uri GetUriFromAdressAndprot(string address, int port)
        {
            return new Uri("http://" + address + ":" + port);
        }

        private void ProcessCompleteDeviceList(HttpResponseMessage response, Uri proxyAddress)
        {
            try
            {
                // Blocks until the response body has been read.
                var result = response.Content.ReadAsStringAsync().Result;
                logger.Write(TraceLevel.Info, "", string.Format("Getting device id details from Server {0}", proxyAddress.AbsoluteUri));
                // Only a success status with a non-blank body is merged. A body that is not valid
                // JSON lands in the catch and is logged.
                if (response.IsSuccessStatusCode && !string.IsNullOrWhiteSpace(result))
                {
                    ConcurrentDictionary<string, DeviceData> result2 = JsonConvert.DeserializeObject<ConcurrentDictionary<string, DeviceData>>(result);
                    ValidDeviceListWrapper.AddRange(result2);
                }
            }
            catch (Exception ex)
            {
                logger.Write(TraceLevel.Error, "", ex.GetMessageForException());
            }
        }

        private void LogHttpException(Exception ex, Uri proxyAddress)
        {
            logger.Write(TraceLevel.Error, "", string.Format("Getting device id details from Server {0}, Error : {1}", proxyAddress.AbsoluteUri, ex.GetMessageForException()));
        }

        /// <summary>
        /// The given URI is set as the handler's proxy and the base address is the constant sync
        /// URL, so each request is addressed to that URL and sent through the peer. With a null URI
        /// no proxy is set.
        /// </summary>
        public static HttpClient GetHttpClient(Uri proxyAddress)
        {
            HttpClientHandler handler = new HttpClientHandler();
            if (proxyAddress != null)
            {
                handler.Proxy = new WebProxy(proxyAddress);
                handler.UseProxy = true;
            }
            HttpClient client = new HttpClient(handler)
            {
                BaseAddress = new Uri(Constants.SERVER_DATA_SYNC_BASE_URL)
            };
            return client;
        }
    }
}
