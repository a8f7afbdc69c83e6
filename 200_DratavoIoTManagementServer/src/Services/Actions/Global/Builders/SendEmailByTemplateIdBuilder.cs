/*
 * Builds the abstract global action that sends an email chosen by template. Its single required
 * input is the template's unique identifier, which replaces the recipients, subject and body
 * inputs of the plain email action.
 */
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;

namespace Dratavo.IoT.ManagementServer.Services.Actions.Global.Builders
{
    public class SendEmailByTemplateIdBuilder
    {
        public const string ID = "Global_SendEmailByTemplateId";
        /// <summary>
        /// Serves as the input's dictionary key, Id and Name. It has the same text as the Slack and
        /// SMS template builders' keys.
        /// </summary>
        public const string TemplateIdKey = "TemplateId";
        public const string Name = "Send Email By TemplateId";

        public static Action CreateAction()
        {
            // IsList is false, so exactly one template identifier is declared per action.
            return new Action
            {
                Id = ID,
                IsActionAbstract = true,
                Inputs = new Dictionary<string, ActionInput>
                {
                    {
                        TemplateIdKey,
                        new ActionInput
                        {
                            Id = TemplateIdKey,
                            Name = TemplateIdKey,
                            Optional = false,
                            Type = new ActionInputType
                            {
                                IsList = false,
                                Type = PropertyType.UniqueIdentifier
                            }
                        }
                    }
                },
                Name = Name
            };
        }
    }
}
