/*
 * Describes the abstract global action that sends an email built from a stored template. It takes
 * one required integer input, the template id, instead of recipients, subject and body.
 */
using System.Collections.Generic;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

public class SendEmailByTemplateIdBuilder
{
    /// <summary>
    /// The action type ID
    /// </summary>
    public const string ID = "Global_SendEmailByTemplateId";

    /// <summary>
    /// The input name
    /// </summary>
    public const string TemplateIdKey = "TemplateId";

    /// <summary>
    /// The action name
    /// </summary>
    public const string Name = "Send Email By TemplateId";

    /// <summary>
    /// Creates the action.
    /// </summary>
    /// <returns>The action</returns>
    public static Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action CreateAction()
    {
        // TemplateIdKey is used as the dictionary key, the Id and the display name of the single
        // input. No default or range is given, so the description itself accepts any integer id.
        return new Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action
        {
            Id = ID,
            IsActionAbstract = true,
            Inputs = new Dictionary<string, ActionInput>
            {
                {
                    TemplateIdKey, new ActionInput
                    {
                        Id = TemplateIdKey,
                        Name = TemplateIdKey,
                        Optional = false,
                        Type = new ActionInputType
                        {
                            IsList = false,
                            Type = PropertyType.integer
                        }
                    }
                },
            },
            Name = Name,
        };
    }
}
