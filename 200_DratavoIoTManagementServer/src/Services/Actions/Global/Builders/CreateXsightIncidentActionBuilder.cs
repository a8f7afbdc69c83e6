/*
 * Declares the global action that creates an incident with a title, a description and a priority.
 * All three inputs are required text inputs. Their keys, Ids and display names are plain string
 * literals rather than constants. Any code that reads these inputs back must therefore match the
 * exact spellings "Title", "Description" and "Priority".
 */
using System.Collections.Generic;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.ProtocolDefinitions.Models.Data;

namespace Dratavo.IoT.ManagementServer.Services.Actions.Global.Builders
{
    public static class CreateXsightIncidentActionBuilder
    {
        public const string ID = "Global_CreateXsightIncident";
        public const string Name = "Create DRATAVO XSight Incident";

        /// <summary>
        /// Like the other global builders, the action is marked abstract and identified by the ID
        /// constant.
        /// </summary>
        public static Action CreateAction() => new()
        {
            Id = ID,
            IsActionAbstract = true,
            Inputs = new Dictionary<string, ActionInput>
            {
                {
                    "Title", new ActionInput
                    {
                        Id = "Title",
                        Name = "Title",
                        Optional = false,
                        Type = new ActionInputType
                        {
                            DefaultValue = [string.Empty],
                            IsList = false,
                            Type = PropertyType.Text,
                            MaxStringLength = 100
                        }
                    }
                },
                {
                    "Description", new ActionInput
                    {
                        Id = "Description",
                        Name = "Description",
                        Optional = false,
                        Type = new ActionInputType
                        {
                            DefaultValue = [string.Empty],
                            IsList = false,
                            Type = PropertyType.Text
                        }
                    }
                },
                {
                    "Priority", new ActionInput
                    {
                        Id = "Priority",
                        Name = "Priority",
                        Optional = false,
                        Type = new ActionInputType
                        {
                            DefaultValue = ["Minor"],
                            EnumValues = new Enum
                            {
                                Values =
                                {
                                    "Low",
                                    "Minor",
                                    "Major",
                                    "Critical",
                                    "Blocker"
                                }
                            },
                            IsList = false,
                            Type = PropertyType.Text
                        }
                    }
                }
            },
            Name = Name
        };
    }
}
