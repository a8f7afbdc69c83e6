/*
 * Builds the abstract global action for posting a Slack message, with two required string inputs:
 * the channel and the message text. Each input's maximum length comes from the
 * SlackMessageTemplate limits, so the lengths declared on the action follow the template entity's
 * bounds. Each call creates a new Action and new inputs.
 */
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;

namespace Dratavo.IoT.ManagementServer.Services.Actions.Global.Builders
{
    public class PostSlackMessageActionBuilder
    {
        public const string ID = "Global_PostSlackMessage";

        /// <summary>
        /// Each key is also the input's Id and Name, so renaming one of these constants changes all
        /// three places where that input is identified.
        /// </summary>
        public const string ChannelKey = "Channel";
        public const string MessageKey = "Message";

        /// <summary>
        /// MaxStringLength is unsigned, so the template's length constants are cast to uint when
        /// each input is declared. Neither input is optional.
        /// </summary>
        public static Action CreateAction()
        {
            // The display name is written here as a literal rather than exposed as a constant, so
            // ID is the only public constant that identifies this action.
            return new Action
            {
                Id = ID,
                IsActionAbstract = true,
                Inputs = new Dictionary<string, ActionInput>
                {
                    {
                        ChannelKey,
                        new ActionInput
                        {
                            Id = ChannelKey,
                            Name = ChannelKey,
                            Optional = false,
                            Type = new ActionInputType
                            {
                                IsList = false,
                                Type = PropertyType.String,
                                MaxStringLength = (uint)SlackMessageTemplate.ChannelMaxLength
                            }
                        }
                    },
                    {
                        MessageKey,
                        new ActionInput
                        {
                            Id = MessageKey,
                            Name = MessageKey,
                            Optional = false,
                            Type = new ActionInputType
                            {
                                IsList = false,
                                Type = PropertyType.String,
                                MaxStringLength = (uint)SlackMessageTemplate.MessageMaxLength
                            }
                        }
                    }
                },
                Name = "Post Message on Slack"
            };
        }
    }
}
