/*
 * Defines the abstract global action named Send SMS By TemplateId, with one required single-value
 * integer input keyed TemplateId.
 */
using System.Collections.Generic;

using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

/// <summary>
/// The class is internal, so CreateAction and the public constants are reachable only from within
/// this assembly.
/// </summary>
internal class SendSMSByTemplateIdBuilder
{
    /// <summary>Global Action by Template ID (ID).</summary>
    public const string ID = "Global_SendSMSByTemplateId";

    /// <summary>Input Name.</summary>
    public const string TemplateIdKey = "TemplateId";

    /// <summary>Action Name.</summary>
    public const string Name = "Send SMS By TemplateId";

    public static Action CreateAction()
    {
        // The input's key, Id and display name all equal TemplateIdKey. A new Action is built on
        // each call, so callers may change it freely.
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
                            Type = PropertyType.integer,
                        },
                    }
                },
            },
            Name = Name,
        };
    }
}
