/*
 * Builds the abstract global enroll action, which declares no inputs, under a fixed ID and display
 * name.
 */
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;

namespace Dratavo.IoT.ManagementServer.Services.Actions.Global.Builders
{
    public static class EnrollActionBuilder
    {
        public const string ID = "Global_Enroll";
        public const string Name = "Enroll";

        public static Action CreateAction()
        {
            // Each call returns a new Action with its own empty inputs dictionary, so changing one
            // result does not affect later calls.
            return new Action
            {
                Id = ID,
                IsActionAbstract = true,
                Inputs = new Dictionary<string, ActionInput>(),
                Name = Name
            };
        }
    }
}
