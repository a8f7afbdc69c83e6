/*
 * Defines the abstract global Set State action. Its required Status input is shown as State,
 * limited to Green, Yellow and Red, with Green as the default. An optional free-text Comment
 * allows up to 250 characters.
 */
using System.Collections.Generic;

using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Data;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;
using Enum = Dratavo.Connect.ProtocolDefinitions.Models.Data.Enum;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

/// <summary>
/// The action name is Set State while its id is Global_SetStatus.
/// </summary>
public static class SetStatusActionBuilder
{
    /// <summary>Global Action ID.</summary>
    public const string ID = "Global_SetStatus";

    /// <summary>Action Name.</summary>
    public const string Name = "Set State";

    /// <summary>Input Name.</summary>
    public const string StatusKey = "Status";
    /// <summary>Input Name.</summary>
    public const string StatusName = "State";
    /// <summary>Input Name.</summary>
    public const string CommentKey = "Comment";

    /// <summary>
    /// Status is stored under the key Status but shown as State, so code reading the input must use
    /// StatusKey rather than StatusName. Its enum lists values without labels, unlike
    /// SetComplianceStatusActionBuilder. Comment is optional and single-value, so it may be absent
    /// from a configured action.
    /// </summary>
    public static Action CreateAction()
    {
        return new Action
        {
            Id = ID,
            IsActionAbstract = true,
            Inputs = new Dictionary<string, ActionInput>
            {
                {
                    StatusKey,
                    new ActionInput
                    {
                        Id = StatusKey,
                        Name = StatusName,
                        Optional = false,
                        Type = new ActionInputType
                        {
                            DefaultValue = ["Green"],
                            EnumValues = new Enum
                            {
                                Values =
                                {
                                    "Green",
                                    "Yellow",
                                    "Red"
                                },
                            },
                            IsList = false,
                            Type = PropertyType.@string,
                        },
                    }
                },
                {
                    CommentKey,
                    new ActionInput
                    {
                        Id = CommentKey,
                        Name = CommentKey,
                        Optional = true,
                        Type = new ActionInputType
                        {
                            IsList = false,
                            Type = PropertyType.@string,
                            MaxStringLength = 250,
                        },
                    }
                },
            },
            Name = Name,
        };
    }
}
