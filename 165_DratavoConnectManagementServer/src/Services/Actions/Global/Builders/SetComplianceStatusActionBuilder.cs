/*
 * Defines the abstract global Set Compliance Status action, with one required string input,
 * Status, limited to Pending, Compliant and NonCompliant and defaulting to Pending. One helper
 * returns the action with the Status value pre-filled from a ComplianceStatus. Another builds a
 * condition view that sets Compliant or NonCompliant from a pass or fail flag.
 */
using System.Collections.Generic;

using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Data;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

public static class SetComplianceStatusActionBuilder
{
    /// <summary>Global Action ID.</summary>
    public const string ID = "Global_SetComplianceStatus";

    /// <summary>
    /// StatusKey is the input key and Id, and StatusName is the shown name; both are Status here.
    /// </summary>
    public const string Name = "Set Compliance Status";
    public const string StatusKey = "Status";
    public const string StatusName = "Status";

    public static Action CreateAction()
    {
        // Labels and Values pair by position, so NonCompliant is shown as Non-Compliant. Their
        // brace syntax adds to the lists the Enum object already holds rather than assigning new
        // ones.
        return new()
        {
            Id = ID,
            IsActionAbstract = true,
            Inputs = new Dictionary<string, ActionInput>
            {
                {
                    StatusKey,
                    new()
                    {
                        Id = StatusKey,
                        Name = StatusName,
                        Optional = false,
                        Type = new()
                        {
                            DefaultValue =
                            [
                                "Pending"
                            ],
                            EnumValues = new()
                            {
                                Labels =
                                {
                                    "Pending",
                                    "Compliant",
                                    "Non-Compliant"
                                },
                                Values =
                                {
                                    "Pending",
                                    "Compliant",
                                    "NonCompliant"
                                },
                            },
                            IsList = false,
                            Type = PropertyType.@string
                        }
                    }
                },
            },
            Name = Name,
        };
    }

    /// <summary>
    /// Pre-fills the Status input with the name of the enum, which matches the allowed values.
    /// </summary>
    public static Action CreateAction(ComplianceStatus complianceStatus)
    {
        // Example: ComplianceStatus.NonCompliant gives NonCompliant, which matches the Values
        // entry, not the hyphenated label.
        var status = complianceStatus.ToString();
        var action = CreateAction();
        // A new ListOfValues is assigned, so the input holds exactly this one status.
        action.Inputs[StatusKey].Values = new ListOfValues();
        action.Inputs[StatusKey].Values.Value.Add(status);
        return action;
    }

    public static ConditionActionView CreateSetComplianceStatusActionConditionView(bool passOrFail)
    {
        // Only Compliant or NonCompliant can result; Pending is never produced here.
        ComplianceStatus complianceStatus = passOrFail ? ComplianceStatus.Compliant : ComplianceStatus.NonCompliant;

        // Like CreateAction(ComplianceStatus), this writes the enum name, not its number.
        return new()
        {
            ActionId = ID,
            Inputs = new Dictionary<string, InputView>
            {
                {
                    StatusKey,
                    new InputView
                    {
                        Id = StatusKey,
                        Values = [complianceStatus.ToString()]
                    }
                }
            }
        };
    }
}
