/*
 * Describes the abstract global action that sends an email. It takes required Recipients and
 * Subject inputs and an optional Body, all single strings. The public key constants are the names
 * under which each submitted value is stored. CreateAction returns a newly built action on each
 * call.
 */
using System.Collections.Generic;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

public class SendEmailActionBuilder
{
    /// <summary>
    /// The action type ID
    /// </summary>
    public const string ID = "Global_SendEmail";

    public const string Name = "Send Email";

    /// <summary>
    /// Key of the recipients input. IsList is false for it, so the recipients arrive as one string
    /// value.
    /// </summary>
    public const string RecipientsKey = "Recipients";

    public const string SubjectKey = "Subject";

    /// <summary>
    /// Key of the body input, which is the only optional input of this action.
    /// </summary>
    public const string BodyKey = "Body";

    public static Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action CreateAction()
    {
        // None of the three inputs sets MaxStringLength or a default value, so this description
        // places no length limit on the subject or body. Each key also serves as the input's Id
        // and display name.
        return new Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action
        {
            Id = ID,
            IsActionAbstract = true,
            Inputs = new Dictionary<string, ActionInput>
            {
                {
                    RecipientsKey, new ActionInput
                    {
                        Id = RecipientsKey,
                        Name = RecipientsKey,
                        Optional = false,
                        Type = new ActionInputType
                        {
                            IsList = false,
                            Type = PropertyType.@string
                        }
                    }
                },
                {
                    SubjectKey, new ActionInput
                    {
                        Id = SubjectKey,
                        Name = SubjectKey,
                        Optional = false,
                        Type = new ActionInputType
                        {
                            IsList = false,
                            Type = PropertyType.@string
                        }
                    }
                },
                {
                    BodyKey, new ActionInput
                    {
                        Id = BodyKey,
                        Name = BodyKey,
                        Optional = true,
                        Type = new ActionInputType
                        {
                            IsList = false,
                            Type = PropertyType.@string
                        }
                    }
                }
            },
            Name = Name
        };
    }
}
