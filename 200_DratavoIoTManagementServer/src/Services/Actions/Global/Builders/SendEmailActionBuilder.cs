/*
 * Builds the abstract global send-email action, with required Recipients and Subject string inputs
 * and an optional Body. Unlike the Slack and rename builders, none of the three inputs sets a
 * maximum string length. IsList is false, so all recipients travel in one string value rather than
 * as a list. Each call returns a new Action.
 */
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;

namespace Dratavo.IoT.ManagementServer.Services.Actions.Global.Builders
{
    public class SendEmailActionBuilder
    {
        public const string ID = "Global_SendEmail";

        /// <summary>
        /// Each key is reused as its input's dictionary key, Id and Name, so submitted values must
        /// be looked up under exactly these strings.
        /// </summary>
        public const string RecipientsKey = "Recipients";
        public const string SubjectKey = "Subject";
        public const string BodyKey = "Body";

        /// <summary>
        /// Body is the only optional input. The display name "Send Email" is set inline and has no
        /// constant, so callers identify this action by ID.
        /// </summary>
        public static Action CreateAction()
        {
            return new Action
            {
                Id = ID,
                IsActionAbstract = true,
                Inputs = new Dictionary<string, ActionInput>
                {
                    {
                        RecipientsKey,
                        new ActionInput
                        {
                            Id = RecipientsKey,
                            Name = RecipientsKey,
                            Optional = false,
                            Type = new ActionInputType
                            {
                                IsList = false,
                                Type = PropertyType.String
                            }
                        }
                    },
                    {
                        SubjectKey,
                        new ActionInput
                        {
                            Id = SubjectKey,
                            Name = SubjectKey,
                            Optional = false,
                            Type = new ActionInputType
                            {
                                IsList = false,
                                Type = PropertyType.String
                            }
                        }
                    },
                    {
                        BodyKey,
                        new ActionInput
                        {
                            Id = BodyKey,
                            Name = BodyKey,
                            Optional = true,
                            Type = new ActionInputType
                            {
                                IsList = false,
                                Type = PropertyType.String
                            }
                        }
                    }
                },
                Name = "Send Email"
            };
        }
    }
}
