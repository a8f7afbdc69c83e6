using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.ManagementServer.Services.Actions.Global.Builders
{
    /// <summary>
    /// Builds the abstract action that generates and deploys a certificate from a required template
    /// identifier.
    /// </summary>
    public static class GenerateAndDeployCertificateActionBuilder
    {
        public const string ID = "Global_GenerateAndDeployCertificate";
        public static string Name = "Generate And Deploy Certificate";

        /// <summary>
        ///  Note that the action name can be configured by the business users separately and is tracked in tslMessage schema.
        ///  So, this builder, when creating a "GenerateAndDeployCertificate" action, sets a default name, but can be overridden from the caller side.
        /// </summary>
        public static Action CreateAction(string actionName)
        {
            // This overwrites the static Name, so a custom name passed once becomes the default
            // for every later call that passes null.
            Name = actionName ?? Name;

            // The input is marked long-running, so callers should expect the result to arrive
            // later.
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
                ActionSemanticType = ActionSemanticType.Security,
                IsLongRunning = true
            };
        }
    }
}
