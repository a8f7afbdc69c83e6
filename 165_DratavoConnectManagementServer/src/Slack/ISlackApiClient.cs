/*
 * Declares a Slack client that connects with a config, posts messages, uploads named streams to a
 * channel, and raises a two-string event when its token is refreshed.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.Slack.Message;

namespace Dratavo.Connect.ManagementServer.Slack
{
    public interface ISlackApiClient
    {
        Task ConnectAsync(SlackConfig newConfig, bool isTestCall = false);
        Task PostMessageAsync(SlackMessage message);
        Task UploadFilesAsync(string channelName, string message, Dictionary<string, Stream> attachmentPaths);
        event System.Action<string, string> OnTokenRefreshed;
    }
}
