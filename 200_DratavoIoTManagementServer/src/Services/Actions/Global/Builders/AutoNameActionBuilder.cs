/*
 * Declares the global auto-name action, whose single required text input carries the name to give
 * a device. The class has only static members and no state, and this file has no helper that reads
 * the name back.
 */
using System.Collections.Generic;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;

namespace Dratavo.IoT.ManagementServer.Services.Actions.Global.Builders
{
    public class AutoNameActionBuilder
    {
        public const string ID = "Global_AutoName";
        public const string NameKey = "Name";
        public const string Name = "Auto Name Device";

        /// <summary>
        /// The input's key, Id and display name are all NameKey. The value defaults to an empty
        /// string and is limited to 150 characters.
        /// </summary>
        public static Action CreateAction() => new()
        {
            Id = ID,
            IsActionAbstract = true,
            Inputs = new Dictionary<string, ActionInput>
            {
                {
                    NameKey, new ActionInput
                    {
                        Id = NameKey,
                        Name = NameKey,
                        Optional = false,
                        Type = new ActionInputType
                        {
                            DefaultValue = [string.Empty],
                            IsList = false,
                            Type = Common.Definitions.DataTypes.PropertyType.Text,
                            MaxStringLength = 150
                        }
                    }
                }
            },
            Name = Name
        };
    }
}
