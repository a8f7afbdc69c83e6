using System.Collections.Generic;
using System.IO;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Slack.Message;

namespace Dratavo.Connect.ManagementServer.Services.Messaging;

/// <summary>
/// Describes one chat message; every request grouped into the same bucket is expected to share
/// these values apart from AffectedDevices.
/// </summary>
public class SlackActionTemplate
{
    public SlackMessageTypes MessageType;

    public string Channel;

    public string Text;

    public Dictionary<string, Stream> AttachmentStreams;

    public SlackMessage RawMessage;

    public int TemplateId;

    public string ActionName;

    public IList<IDevice> AffectedDevices;

    /// <summary>
    /// Set only by a test call; the message is then sent with this configuration instead of the
    /// stored one.
    /// </summary>
    public SlackConfig Config;
}
