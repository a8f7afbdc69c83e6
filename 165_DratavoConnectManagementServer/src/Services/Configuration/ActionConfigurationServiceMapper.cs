/*
 * Converts an action configuration view into the stored ActionConfiguration entity in one static
 * call. It serializes the action list to JSON and adds one device-type link per id. It then sets
 * either the creation audit fields for a new record or the existing Id for an update.
 */
using System;
using System.Text.Json;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.Configurations;
using Dratavo.Connect.ManagementServer.WebEntities.Configurations;


namespace Dratavo.Connect.ManagementServer.Services.Configuration;
public class ActionConfigurationServiceMapper
{
    /// <summary>
    /// Maps ActionConfigurationView to ActionConfiguration.
    /// </summary>
    /// <param name="actionConfigurationView">ActionConfigurationView.</param>
    /// <param name="lastModifiedUserId">Last modified user id.</param>
    /// <param name="createdUserId">Created user id.</param>
    /// <param name="addUser">Indicates the new user flag.</param>
    /// <returns>ActionConfiguration.</returns>
    public static ActionConfiguration CreateActionConfigurationObjectFromView(
        ActionConfigurationView actionConfigurationView,
        int lastModifiedUserId,
        int? createdUserId,
        bool addUser = false
    )
    {
        ActionConfiguration actionConfiguration = new()
        {
            Name = actionConfigurationView.Name,
            Description = actionConfigurationView.Description,
            LastModifiedBy = lastModifiedUserId,
            ActionConfigurationInputs = JsonSerializer.Serialize(actionConfigurationView.Actions, JsonSerializerUtilities.DefaultOptions),
            NumberOfActions = actionConfigurationView.Actions?.Count ?? 0,
            LastModifiedDate = DateTimeOffset.UtcNow
        };

        // DeviceTypeIds must be non-null, and duplicate ids produce duplicate link rows.
        foreach (int deviceTypeId in actionConfigurationView.DeviceTypeIds)
        {
            actionConfiguration.ActionConfigurationDeviceTypes.Add(new ActionConfigurationDeviceType()
            {
                DeviceTypeId = deviceTypeId
            });
        }

        if (addUser)
        {
            // With addUser true, a null createdUserId throws InvalidOperationException here.
            actionConfiguration.CreatedBy = createdUserId!.Value;
            actionConfiguration.CreationDate = DateTimeOffset.UtcNow;
        }
        else
        {
            // Updates carry the view's Id so the entity matches the existing record, while
            // CreatedBy and CreationDate keep their defaults.
            actionConfiguration.Id = actionConfigurationView.Id;
        }
        return actionConfiguration;
    }
}
