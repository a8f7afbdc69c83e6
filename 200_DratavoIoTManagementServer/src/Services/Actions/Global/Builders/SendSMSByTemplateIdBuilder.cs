/*
 * Builds the abstract global action that sends an SMS chosen by template. Its single required
 * input is the template's unique identifier instead of phone numbers and text.
 */
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;

namespace Dratavo.IoT.ManagementServer.Services.Actions.Global.Builders
{
    /// <summary>
    /// This class has no access modifier, so it is internal to its assembly, unlike the other
    /// template-ID builders, which are public.
    /// </summary>
    class SendSMSByTemplateIdBuilder
    {
        public const string ID = "Global_SendSMSByTemplateId";
        public const string TemplateIdKey = "TemplateId";
        public const string Name = "Send SMS By TemplateId";

        public static Action CreateAction()
        {
            // The input is a single UniqueIdentifier keyed, identified and named by TemplateIdKey.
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
