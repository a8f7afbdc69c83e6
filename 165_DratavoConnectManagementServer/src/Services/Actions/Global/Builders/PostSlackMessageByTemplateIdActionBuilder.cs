/*
 * Describes the abstract global action that posts a Slack message from a stored template. It takes
 * a single required integer input, the template id, rather than channel and text.
 */
using System.Collections.Generic;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

public class PostSlackMessageByTemplateIdActionBuilder
{
    /// <summary>
    /// The action type ID
    /// </summary>
    public const string ID = "Global_PostSlackMessageByTemplateId";
        
    /// <summary>
    /// The input name
    /// </summary>
    public const string TemplateIdKey = "TemplateId";

    /// <summary>
    /// The action name
    /// </summary>
    public const string Name = "Post Message on Slack By TemplateId";
    
    /// <summary>
    /// Creates the action.
    /// </summary>
    /// <returns>The action</returns>
    public static Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action CreateAction()
    {
        // TemplateIdKey is used as the dictionary key, the Id and the display name of the only
        // input. No default value or range is set, so any integer is accepted by this description.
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
