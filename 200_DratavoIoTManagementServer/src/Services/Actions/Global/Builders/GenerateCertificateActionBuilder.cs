using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.ManagementServer.Services.Actions.Global.Builders
{
    /// <summary>
    /// Builds the abstract action that generates a certificate from a required template identifier,
    /// with no long-running flag.
    /// </summary>
    public static class GenerateCertificateActionBuilder
    {
        public const string ID = "Global_GenerateCertificate";
        public static string Name = "Generate Certificate";

        /// <summary>
        /// Note that the action name can be configured by the business users separately and is tracked in tslMessage schema.
        ///  So, this builder, when creating a "GenerateCertificate" action, sets a default name, but can be overridden from the caller side.
        /// </summary>
        public static Action CreateAction(string actionName)
        {
            // This writes to the shared static Name, so one caller's custom name stays as the
            // default for later null calls.
            Name = actionName ?? Name;
            return new Action
            {
                Id = ID,
                IsActionAbstract = true,
                Inputs = new Dictionary<string, ActionInput>
                {
                    { GlobalConstants.CertificateTemplateId, new ActionInput
                    {
                        Id = GlobalConstants.CertificateTemplateId,
                        Name = GlobalConstants.CertificateTemplateIdName,
                        Optional = false,
                        Type = new ActionInputType
                        {
                            IsList = false,
                            Type = PropertyType.UniqueIdentifier
                        }
                    }}
                },
                Name = Name,
                ActionSemanticType = ActionSemanticType.Security
            };
        }
    }
}
