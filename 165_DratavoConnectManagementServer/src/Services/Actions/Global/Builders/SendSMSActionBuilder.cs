/*
 * Defines the abstract global Send SMS action with two required single-value string inputs: one
 * for recipients' phone numbers and one for the message text.
 */
using System.Collections.Generic;

using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

/// <summary>
/// Holds only constants and a static factory, though the class itself is not static.
/// </summary>
public class SendSMSActionBuilder
{
    /// <summary>Global Action ID.</summary>
    public const string ID = "Global_SendSMS";

    /// <summary>Action Name.</summary>
    public const string Name = "Send SMS";
    /// <summary>Input Name.</summary>
    public const string PhoneNumbersKey = "Recipients' Phone Numbers";
    /// <summary>Input Name.</summary>
    public const string TextKey = "Text";

    /// <summary>
    /// Each input's key, Id and display name are the same constant, so changing PhoneNumbersKey or
    /// TextKey renames the stored key and the shown label together. IsList is false, so all
    /// recipients go into one string value. Neither input sets a length limit.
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
                    PhoneNumbersKey,
                    new ActionInput
                    {
                        Id = PhoneNumbersKey,
                        Name = PhoneNumbersKey,
                        Optional = false,
                        Type = new ActionInputType
                        {
                            IsList = false,
                            Type = PropertyType.@string,
                        },
                    }
                },
                {
                    TextKey,
                    new ActionInput
                    {
                        Id = TextKey,
                        Name = TextKey,
                        Optional = false,
                        Type = new ActionInputType
                        {
                            IsList = false,
                            Type = PropertyType.@string,
                        },
                    }
                },
            },
            Name = Name,
        };
    }
}
