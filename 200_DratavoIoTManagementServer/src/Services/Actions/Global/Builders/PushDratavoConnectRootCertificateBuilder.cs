using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.ManagementServer.Services.Actions.Global.Builders
{
    /// <summary>
    /// Builds the abstract action that pushes the root certificate; it takes no inputs and is
    /// grouped under software provisioning.
    /// </summary>
    public static class PushDratavoConnectRootCertificateBuilder
    {
        public const string ID = "Global_PushDratavoConnectRootCertificate";
        public static string Name = "Push DRATAVO Connect Root Certificate";

        /// <summary>
        /// Note that the action name can be configured by the business users separately and is tracked in tslMessage schema.
        /// So, this builder, when creating a "PushDratavoConnectRootCertificate" action, sets a default name, but can be overridden from the caller side.
        /// </summary>
        public static Action CreateAction(string actionName)
        {
            // Falls back to the shared default Name when no custom name is given.
            var name = actionName ?? Name;

            return new Action
            {
                Id = ID,
                IsActionAbstract = true,
                Inputs = new Dictionary<string, ActionInput>(),
                Name = name,
                ActionSemanticType = ActionSemanticType.SoftwareProvisioning
            };
        }
    }
}
