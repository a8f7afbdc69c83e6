/*
 * Defines a global abstract action, at high priority, with four required string inputs: an event
 * type picked from two enum values, plus service, customer and location names. It also exposes a
 * fixed list of reserved property names in Type#property form. It builds a device-type whitelist
 * from a configured comma-separated setting. Each call to CreateAction or GetDeviceTypeWhitelist
 * returns a new object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;

public static class SendEventInfoToGoogleCloudPubSubActionBuilder
{
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// ID is also used as the action Id and in the whitelist error log.
    /// </summary>
    public const string ID = "Global_SendEventInfoToGoogleCloudPubSub";
    public const string Name = "Send Event Info To Google Cloud Pub/Sub";

    /// <summary>
    /// Reservations for this action - these property values should not be modified by a Lambda if they are present.
    /// </summary>
    public static readonly List<string> ActionPropertyReservations =
    [
        "GenericDeviceState#serial-number",

        "PrintEventData#RawPrintStringData",
        "PrintEventData#PrintEventTimestamp",
        "PrintEventData#TagIdentifier",
        "PrintEventData#OriginalEpc",
        "PrintEventData#TargetEpc",
        "PrintEventData#ActualEpc",
        "PrintEventData#Status",
        "PrintEventData#Disposition",
        "PrintEventData#Step",
        "PrintEventData#TrackingNumber",
        "PrintEventData#ZipCode",
        "PrintEventData#Maxicode",
        "PrintEventData#RetryAttempts",
        "PrintEventData#PremierIndicator",

        "GenericNetworkConnectivity#connectivity_strength",

        "PrintEventData#ErrorCode",
        "PrintEventData#ErrorStatus",
    ];

    /// <summary>
    /// Returns a new set of trimmed, non-empty, distinct device types, or null.
    /// </summary>
    public static HashSet<string> GetDeviceTypeWhitelist()
    {
        try
        {
            var raw = MSParameterInfo.GoogleCloudPubSubActionAllowedDeviceTypesCommaSeparated;

            // Null means no whitelist is configured. It is also returned when reading or parsing
            // throws, so callers cannot tell the two cases apart.
            if (string.IsNullOrWhiteSpace(raw))
            {
                return null;
            }

            // Example: " a, b,,a " splits and trims to a, b and a, with the empty piece dropped,
            // and Distinct leaves the set {a, b}.
            return [.. raw.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Distinct()];
        }
        catch (Exception e)
        {
            // Errors are logged with the action ID and end as null rather than as an exception.
            Log.Error(e, "Exception when assembling device type whitelist for action {0}", ID);
            return null;
        }
    }

    public static Action CreateAction()
    {
        // Each input's key equals its Id. The EventType values pair with labels by position, so
        // print-event shows as Print Event and health-event as Health Event, and the value is
        // capped at 100 characters. The three name inputs allow 200 characters and carry the same
        // macro hint.
        return new()
        {
            Id = ID,
            IsActionAbstract = true,
            Priority = Priorities.High,
            Name = Name,
            Inputs = new Dictionary<string, ActionInput>()
            {
                ["EventType"] = new()
                {
                    Id = "EventType",
                    Name = "Event Type",
                    Optional = false,
                    Type = new ActionInputType()
                    {
                        IsList = false,
                        Type = PropertyType.@string,
                        MaxStringLength = 100,
                        EnumValues = new()
                        {
                            Values = ["print-event", "health-event"],
                            Labels = ["Print Event", "Health Event"],
                        },
                    }
                },

                ["ServiceName"] = new()
                {
                    Id = "ServiceName",
                    Name = "Service Name",
                    Optional = false,
                    Type = new ActionInputType()
                    {
                        IsList = false,
                        Type = PropertyType.@string,
                        MaxStringLength = 200,
                    },
                    Hint = "Recommended: Reference a group custom attribute for this property, using a macro",
                },

                ["CustomerName"] = new()
                {
                    Id = "CustomerName",
                    Name = "Customer Name",
                    Optional = false,
                    Type = new ActionInputType()
                    {
                        IsList = false,
                        Type = PropertyType.@string,
                        MaxStringLength = 200,
                    },
                    Hint = "Recommended: Reference a group custom attribute for this property, using a macro",
                },

                ["Location"] = new()
                {
                    Id = "Location",
                    Name = "Location",
                    Optional = false,
                    Type = new ActionInputType()
                    {
                        IsList = false,
                        Type = PropertyType.@string,
                        MaxStringLength = 200,
                    },
                    Hint = "Recommended: Reference a group custom attribute for this property, using a macro",
                },
            },
        };
    }
}
