/*
 * Builds the abstract global action that posts a Slack message chosen by template. It takes one
 * required input, the template's unique identifier, instead of a channel and text.
 */
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;

namespace Dratavo.IoT.ManagementServer.Services.Actions.Global.Builders
{
    public class PostSlackMessageByTemplateIdActionBuilder
    {
        public const string ID = "Global_PostSlackMessageByTemplateId";
        /// <summary>
        /// The single input uses this constant as its dictionary key, its Id and its Name.
        /// </summary>
        public const string TemplateIdKey = "TemplateId";
        public const string Name = "Post Message on Slack By TemplateId";

        public static Action CreateAction()
        {
            // The input type is UniqueIdentifier with IsList false, so the action declares exactly
            // one template identifier.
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
