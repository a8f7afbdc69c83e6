/*
 * Describes the abstract global action that posts a message to a Slack channel. It has two
 * required string inputs, one for the channel and one for the message text. Both length limits
 * come from SlackMessageTemplate, so changing those constants changes the caps advertised here.
 * CreateAction builds a new action on each call.
 */
using System.Collections.Generic;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

public class PostSlackMessageActionBuilder
{
    /// <summary>
    /// The action type ID
    /// </summary>
    public const string ID = "Global_PostSlackMessage";

    public const string Name = "Post Slack Message";

    /// <summary>
    /// Key, Id and display name of the channel input.
    /// </summary>
    public const string ChannelKey = "Channel";

    /// <summary>
    /// Key, Id and display name of the message text input.
    /// </summary>
    public const string MessageKey = "Message";

    public static Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action CreateAction()
    {
        // MaxStringLength is a uint, so the template limits are cast. A negative limit in
        // SlackMessageTemplate would wrap to a very large number. The action's display name is a
        // literal set here, so the Name constant does not reach the built action.
        return new Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action
        {
            Id = ID,
            IsActionAbstract = true,
            Inputs = new Dictionary<string, ActionInput>
            {
                {
                    ChannelKey, new ActionInput
                    {
                        Id = ChannelKey,
                        Name = ChannelKey,
                        Optional = false,
                        Type = new ActionInputType
                        {
                            IsList = false,
                            Type = PropertyType.@string,
                            MaxStringLength = (uint)SlackMessageTemplate.ChannelMaxLength
                        }
                    }
                },
                {
                    MessageKey, new ActionInput
                    {
                        Id = MessageKey,
                        Name = MessageKey,
                        Optional = false,
                        Type = new ActionInputType
                        {
                            IsList = false,
                            Type = PropertyType.@string,
                            MaxStringLength = (uint)SlackMessageTemplate.MessageMaxLength
                        }
                    }
                }
            },
            Name = "Post Message on Slack"
        };
    }
}
