using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Dratavo.IoT.Protocols.Utilities.PADefinitions;

namespace Dratavo.IoT.Protocols.Utilities.PACommon.Connections
{
    /// <summary>
    /// A static helper class to parse intenal Z message and give it to a module. 
    /// </summary>
    public class MsListMessageProcessingHelper
    {

        /// <summary>
        /// Gets a list of MSs from an internal Z message.
        /// </summary>
        /// <param name="incomingMsg">incoming message.</param>
        /// <param name="newMsListProcessor">A MS list processor.</param>
        /// <returns>True if processing finished well, false if a processor failed.</returns>
        public static bool ProcessMsListMessage(Input incomingMsg, Func<IEnumerable<ManagementServerInfo>, bool> newMsListProcessor)
        {
            // Only the first transaction id is used, and the array must not be empty.
            return ProcessMsListMessage(incomingMsg.GetResource(), incomingMsg.TransactionId[0], newMsListProcessor);
        }

        /// <summary>
        /// Gets a list of MSs from an internal Z message.
        /// </summary>
        /// <param name="res"></param>
        /// <param name="transactionId"></param>
        /// <param name="newMsListProcessor">A MS list processor.</param>
        /// <returns>True if processing finished well, false if a processor failed.</returns>
        public static bool ProcessMsListMessage(JToken res, uint transactionId, Func<IEnumerable<ManagementServerInfo>, bool> newMsListProcessor)
        {
            // A missing list or boss field is treated as empty, which yields an empty endpoint
            // list.
            var mSList = res?.SelectToken("ManagementServersList")?.Value<string>() ?? "";
            var bossMs = res?.SelectToken("ManagementServerBoss")?.Value<string>() ?? "";

            var endpoints = new List<ManagementServerInfo>();
            // Entries look like "host:port". Entries without exactly two parts, such as IPv6
            // addresses, are skipped. A non-numeric port throws FormatException.
            foreach (var server in mSList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var items = server.Trim().Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                if (items.Length == 2)
                {
                    endpoints.Add(new ManagementServerInfo(items[0].Trim(), int.Parse(items[1])));
                }
            }

            if (!string.IsNullOrEmpty(bossMs))
            {
                var items = bossMs.Trim().Split(new[] { ':' });
                // The boss is appended as an extra entry even when it is already in the list. The
                // boss string must contain ':' or indexing [1] throws.
                endpoints.Add(new ManagementServerInfo(items[0].Trim(), int.Parse(items[1]), true));
            }

            return newMsListProcessor.Invoke(endpoints);
        }
    }
}
