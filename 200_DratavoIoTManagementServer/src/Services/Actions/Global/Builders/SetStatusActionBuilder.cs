/*
 * Builds the abstract global set-state action. It has a required status input limited to Green,
 * Yellow and Red with Green as the default, and an optional comment of up to 250 characters. Each
 * call returns a new Action.
 */
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.ProtocolDefinitions.Models.Data;

namespace Dratavo.IoT.ManagementServer.Services.Actions.Global.Builders
{
    public static class SetStatusActionBuilder
    {
        public const string ID = "Global_SetStatus";
        public const string Name = "Set State";
        /// <summary>
        /// The input is keyed and identified as "Status" but displayed under the name "State", so
        /// lookups use StatusKey while display uses StatusName.
        /// </summary>
        public const string StatusKey = "Status";
        public const string StatusName = "State";
        /// <summary>
        /// The comment is optional and has no default value, unlike the status input.
        /// </summary>
        public const string CommentKey = "Comment";

        public static Action CreateAction()
        {
            // Unlike the compliance builder, this enum sets only Values and no Labels. Its entries
            // are the Badge member names produced by nameof, so renaming a Badge member changes
            // the allowed values.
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
                                DefaultValue = [nameof(Badge.Green)],
                                EnumValues = new Enum
                                {
                                    Values =
                                    {
                                        nameof(Badge.Green),
                                        nameof(Badge.Yellow),
                                        nameof(Badge.Red)
                                    }
                                },
                                IsList = false,
                                Type = PropertyType.String
                            }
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
                                Type = PropertyType.String,
                                MaxStringLength = 250
                            }
                        }
                    }
                },
                Name = Name
            };
        }
    }
}
