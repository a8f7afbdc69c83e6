/*
 * Declares a Slack API client that connects from a configuration, posts messages, uploads streams
 * as files to a named channel, and signals token refreshes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.Slack.Message;

namespace Dratavo.IoT.ManagementServer.Slack
{
    public interface ISlackApiClient
    {
        /// <summary>
        /// isTestCall defaults to false.
        /// </summary>
        Task ConnectAsync(SlackConfig newConfig, bool isTestCall = false);
        Task PostMessageAsync(SlackMessage message);
        Task UploadFilesAsync(string channelName, string message, Dictionary<string, Stream> attachmentPaths);
        event Action<string, string> OnTokenRefreshed;
    }
}
