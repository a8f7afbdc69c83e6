/*
 * Defines the abstract global rename action. It has a required name input of at most 150
 * characters and an optional description of at most 4000, and both default to an empty string. Two
 * helpers read back the first submitted value of each input from an inputs dictionary and return
 * null when the input or its values are absent. CreateAction and the retrieve methods must
 * therefore use the same NameKey and DescriptionKey.
 */
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;

namespace Dratavo.IoT.ManagementServer.Services.Actions.Global.Builders
{
    public static class RenameDeviceActionBuilder
    {
        public const string ID = "Global_RenameDevice";
        /// <summary>
        /// Name is the action's display name, while NameKey identifies its input; both happen to be
        /// spelled similarly.
        /// </summary>
        public const string Name = "Rename";
        public const string NameKey = "Name";
        public const string DescriptionKey = "Description";

        public static Action CreateAction()
        {
            return new Action
            {
                Id = ID,
                IsActionAbstract = true,
                Name = Name,
                Inputs = new Dictionary<string, ActionInput>
                {
                    {
                        NameKey,
                        new ActionInput
                        {
                            Id = NameKey,
                            Name = NameKey,
                            Optional = false,
                            Type = new ActionInputType
                            {
                                DefaultValue = [string.Empty],
                                IsList = false,
                                Type = PropertyType.String,
                                MaxStringLength = 150
                            }
                        } 
                    },
                    {
                        DescriptionKey,
                        new ActionInput
                        {
                            Id = DescriptionKey,
                            Name = DescriptionKey,
                            Optional = true,
                            Type = new ActionInputType
                            {
                                DefaultValue = [string.Empty],
                                IsList = false,
                                Type = PropertyType.String,
                                MaxStringLength = 4000
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Returns the first value of the Name input. It returns null when there is no Name key,
        /// when Values or its list is null, or when the list is empty. Only index 0 is read, so
        /// extra values are ignored. A null dictionary throws at ContainsKey.
        /// </summary>
        public static string RetrieveNameFromAction(Dictionary<string, ActionInput> actionInputs)
        {
            if (!actionInputs.ContainsKey(NameKey))
            {
                return null;
            }
            var nameActionInput = actionInputs[NameKey];
            // The null-conditional chain gives a nullable int, and comparing null with 0 is false,
            // so a missing list counts as no value.
            bool hasNameValue = nameActionInput.Values?.Value?.Count > 0;
            return hasNameValue ? nameActionInput.Values.Value[0] : null;
        }

        /// <summary>
        /// Works the same way as RetrieveNameFromAction, but for the Description input. For
        /// example, values ["Lab sensor", "x"] give "Lab sensor", and an empty list gives null.
        /// </summary>
        public static string RetrieveDescriptionFromAction(Dictionary<string, ActionInput> actionInputs)
        {
            if (!actionInputs.ContainsKey(DescriptionKey))
            {
                return null;
            }
            var descriptionActionInput = actionInputs[DescriptionKey];
            bool hasDescriptionValue = descriptionActionInput.Values?.Value?.Count > 0;
            return hasDescriptionValue ? descriptionActionInput.Values.Value[0] : null;
        }
    }
}
