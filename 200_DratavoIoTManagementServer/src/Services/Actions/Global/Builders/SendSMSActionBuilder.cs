/*
 * Builds the abstract global send-SMS action, with two required string inputs: recipients' phone
 * numbers and message text. Neither input sets a maximum length. IsList is false, so all phone
 * numbers share one string value.
 */
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;

namespace Dratavo.IoT.ManagementServer.Services.Actions.Global.Builders
{
    public class SendSMSActionBuilder
    {
        public const string ID = "Global_SendSMS";

        /// <summary>
        /// The key contains spaces and an apostrophe and is used verbatim as the input Id and Name,
        /// so any lookup must match it character for character.
        /// </summary>
        public const string PhoneNumbersKey = "Recipients' Phone Numbers";
        public const string TextKey = "Text";

        public static Action CreateAction()
        {
            // Both inputs are non-optional. The display name "Send SMS" is written inline rather
            // than exposed as a constant.
            return new Action
            {
                Id = ID,
                IsActionAbstract = true,
                Inputs = new Dictionary<string, ActionInput>
                {
                    {
                        PhoneNumbersKey,
                        new ActionInput
                        {
                            Id = PhoneNumbersKey,
                            Name = PhoneNumbersKey,
                            Optional = false,
                            Type = new ActionInputType
                            {
                                IsList = false,
                                Type = PropertyType.String
                            }
                        }
                    },
                    {
                        TextKey,
                        new ActionInput
                        {
                            Id = TextKey,
                            Name = TextKey,
                            Optional = false,
                            Type = new ActionInputType
                            {
                                IsList = false,
                                Type = PropertyType.String
                            }
                        }
                    }
                },
                Name = "Send SMS"
            };
        }
    }
}
