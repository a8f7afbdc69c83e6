/*
 * Builds the abstract global set-device-model action. It has one required string input, Model,
 * whose EnumValues is created empty instead of listing any models.
 */
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.ProtocolDefinitions.Models.Data;

namespace Dratavo.IoT.ManagementServer.Services.Actions.Global.Builders
{
    public static class SetDeviceModelActionBuilder
    {
        public const string ID = "Global_SetDeviceModel";
        public const string Name = "Set Device Model";

        /// <summary>
        /// InputConstants.Model names the input key, but CreateAction writes "Model" as a literal,
        /// so the two must be kept equal by hand.
        /// </summary>
        public class InputConstants
        {
            public const string Model = "Model";
        }

        public static Action CreateAction()
        {
            // The empty Enum declares no allowed model values in this builder, and no default
            // value is set.
            return new Action
            {
                Id = ID,
                IsActionAbstract = true,
                Inputs = new Dictionary<string, ActionInput>
                {
                    {
                        "Model",
                            new ActionInput
                            {
                                Id = "Model",
                                Name = "Model",
                                Optional = false,
                                Type = new ActionInputType
                                {
                                    EnumValues = new Enum(),
                                    IsList = false,
                                    Type = PropertyType.String
                                }

                            }
                        }
                },
                Name = Name
            };
        }
    }
}
