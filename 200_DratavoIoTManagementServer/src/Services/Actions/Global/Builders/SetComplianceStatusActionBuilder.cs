/*
 * Builds the abstract global set-compliance-status action. It has one required string input
 * restricted to Pending, Compliant and NonCompliant, with Pending as the default. A second
 * overload builds the same definition and pre-fills that input with a given ComplianceStatus, so
 * both overloads depend on the input being stored under StatusKey.
 */
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.ProtocolDefinitions.Models.Data;

namespace Dratavo.IoT.ManagementServer.Services.Actions.Global.Builders
{
    public static class SetComplianceStatusActionBuilder
    {
        public const string ID = "Global_SetComplianceStatus";
        public const string Name = "Set Compliance Status";
        /// <summary>
        /// StatusKey and StatusName are both "Status", while the input below is declared with the
        /// literal "Status"; all three must stay equal for the overload to find it.
        /// </summary>
        public const string StatusKey = "Status";
        public const string StatusName = "Status";

        public static Action CreateAction()
        {
            // Labels and Values are parallel lists. The third entry is displayed as
            // "Non-Compliant" but stored as the enum name NonCompliant, so stored values never
            // contain the hyphen.
            return new Action
            {
                Id = ID,
                IsActionAbstract = true,
                Inputs = new Dictionary<string, ActionInput>
                {
                    {
                        "Status",
                        new ActionInput
                        {
                            Id = "Status",
                            Name = "Status",
                            Optional = false,
                            Type = new ActionInputType
                            {
                                DefaultValue = [nameof(ComplianceStatus.Pending)],
                                EnumValues = new Enum
                                {
                                    Labels =
                                    {
                                        nameof(ComplianceStatus.Pending),
                                        nameof(ComplianceStatus.Compliant),
                                        "Non-Compliant"
                                    },
                                    Values =
                                    {
                                        nameof(ComplianceStatus.Pending),
                                        nameof(ComplianceStatus.Compliant),
                                        nameof(ComplianceStatus.NonCompliant)
                                    }
                                },
                                IsList = false,
                                Type = PropertyType.String
                            }
                        }

                    }
                },
                Name = Name
            };
        }

        /// <summary>
        /// For example, ComplianceStatus.NonCompliant becomes the value "NonCompliant", which
        /// matches the third EnumValues entry rather than its label.
        /// </summary>
        public static Action CreateAction(ComplianceStatus complianceStatus)
        {
            // The enum's name, so it matches the EnumValues names.
            var complianceStatusValue = complianceStatus.ToString();

            // A new definition is built for each call, so pre-filling its Values does not alter
            // actions returned by other calls.
            var complianceStatusAction = CreateAction();
            // Values is replaced with a new ListOfValues before the status is added, so the input
            // ends up with exactly one value.
            complianceStatusAction.Inputs[StatusKey].Values = new ListOfValues();
            complianceStatusAction.Inputs[StatusKey].Values.Value.Add(complianceStatusValue);

            return complianceStatusAction;
        }
    }
}
