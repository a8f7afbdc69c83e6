/*
 * Keeps one long amount per resource type in a fixed array indexed by the numeric ResourceTypeIds
 * value, and serves as an IResourcesRecord for scheduling checks. Instances start all-zero, or are
 * filled from id/value pairs, copied from another record, or computed as unitsCount times a
 * per-unit record plus a base record. The two CanBeCoveredBy overloads compare the positive
 * entries against a state's available amounts or against another record. Add, Reduce and LimitBy
 * change entries in place, and the Extract methods overwrite every entry from a state.
 * UsedResourceIds and ForEachConsumedResource visit only entries above zero, so zero and negative
 * amounts are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
  // ------------------------------------------------------------------
  public class ResourcesCollection : IResourcesRecord
  {
    // ---------------
    private long[] resources = new long[ResourcesSet.ResourcesCount];

    // ---------------
    public static ResourcesCollection EmptyResourcesCollection { get; } =
      new ResourcesCollection();

    public long this[ResourceTypeIds index]
    {
      get => resources[(int)index];
      set => resources[(int)index] = value;
    }

    /// <summary>
    /// Lazily yields the ids of positive entries in id order; for amounts [0, 5, -1] it yields only
    /// id 1.
    /// </summary>
    public IEnumerable<ResourceTypeIds> UsedResourceIds {
      get
      {
        for (int i = 0; i < ResourcesSet.ResourcesCount; i++)
        {
          if (resources[i] > 0)
          {
            yield return (ResourceTypeIds)i;
          }
        }
      }
    }

    // ---------------
    public ResourcesCollection()
    {
    }

    // ---------------
    public ResourcesCollection(params ResourcesIdValuePair[] resources)
    {
      // A later pair with the same id overwrites an earlier one, and ids not given stay 0.
      foreach (var resource in resources)
      {
        this[resource.ResourceTypeId] = resource.Value;
      }
    }

    // ---------------
    /// <summary>
    /// Creates a copy of the <paramref name="source"/>.
    /// </summary>
    public ResourcesCollection(IResourcesRecord source)
    {
      // A null source leaves every entry at 0.
      if (source == null)
      {
        return;
      }

      foreach (var resourceTypeId in ResourcesSet.Types)
      {
        this[resourceTypeId] = source[resourceTypeId];
      }
    }

    // ---------------
    public ResourcesCollection(
      int unitsCount,
      IResourcesRecord resourcesPerUnit,
      IResourcesRecord resourcesBase = null
      )
    {
      foreach (var resourceTypeId in ResourcesSet.Types)
      {
        long value = 0;

        if (resourcesPerUnit != null)
        {
          // Per-unit amount times count, then the base added once; for example count 3, per-unit 2
          // and base 1 give 7. With both records null the entry is 0.
          value = unitsCount * resourcesPerUnit[resourceTypeId];
        }

        if (resourcesBase != null)
        {
          value += resourcesBase[resourceTypeId];
        }

        this[resourceTypeId] = value;
      }
    }

    // ---------------
    public bool CanBeCoveredBy(IResourcesState resourcesToCheck)
    {
      for (int i=0; i<ResourcesSet.ResourcesCount; i++)
      {
        var requestedResourceValue = resources[i];

        // Entries of zero or below request nothing, so they can never make the check fail.
        if (requestedResourceValue <= 0)
        {
          continue;
        }

        var resourceTypeId = (ResourceTypeIds)i;

        var availableResourceValue =
          ResourcesStateHelper.CalculateAvailableResource(
            resourcesToCheck,
            resourceTypeId
            );

        // Returns false at the first shortfall; an all-zero collection is always covered.
        if (requestedResourceValue > availableResourceValue)
        {
          return false;
        }
      }

      return true;
    }

    // ---------------
    public bool CanBeCoveredBy(IResourcesRecord resourcesToCheck)
    {
      for (int i = 0; i < ResourcesSet.ResourcesCount; i++)
      {
        var requestedResourceValue = resources[i];

        if (requestedResourceValue <= 0)
        {
          continue;
        }

        var resourceTypeId = (ResourceTypeIds)i;

        var availableResourceValue =
          resourcesToCheck[resourceTypeId];

        // Same rule as the state overload, but reads the other record's amount directly instead of
        // computing an available value.
        if (availableResourceValue < requestedResourceValue)
        {
          return false;
        }
      }

      return true;
    }

    // ---------------
    public bool EqualTo(
      IResourcesRecord resourcesToCheck,
      IEnumerable<ResourceTypeIds> resourceTypeIdsToCheck = null
      )
    {
      // Null is never equal; with no id list, every resource type is compared.
      if (resourcesToCheck == null)
      {
        return false;
      }

      var resourceIdsToCheck = resourceTypeIdsToCheck ?? ResourcesSet.Types;

      foreach (var resourceTypeId in resourceIdsToCheck)
      {
        if (this[resourceTypeId] != resourcesToCheck[resourceTypeId])
        {
          return false;
        }
      }

      return true;
    }

    // ---------------
    public void ExtractConsumedValues(
      IResourcesState state
      )
    {
      foreach (var resourceTypeId in ResourcesSet.Types)
      {
        // Every entry is overwritten with the state's Consumed amount for that type.
        resources[(int)resourceTypeId] = state[resourceTypeId].Consumed;
      }
    }

    // ---------------
    public static ResourcesCollection ConsumedValuesFrom(
      IResourcesState state
      )
    {
      ResourcesCollection resources = new ResourcesCollection();

      resources.ExtractConsumedValues(state);

      return resources;
    }

    // ---------------
    public void ExtractAvailableValues(
      IResourcesState state
      )
    {
      foreach (var resourceTypeId in ResourcesSet.Types)
      {
        // Every entry is overwritten with the available amount that ResourcesStateHelper computes
        // for that type.
        resources[(int)resourceTypeId] = 
          ResourcesStateHelper.CalculateAvailableResource(
            state,
            resourceTypeId
          );
      }
    }

    // ---------------
    public static ResourcesCollection AvailableValuesFrom(
      IResourcesState state
    )
    {
      ResourcesCollection resources = new ResourcesCollection();

      resources.ExtractAvailableValues(state);

      return resources;
    }

    // ---------------
    public void Reduce(IResourcesRecord resourcesToReduce)
    {
      if (resourcesToReduce == null)
      {
        return;
      }
      foreach (var resourceTypeId in ResourcesSet.Types)
      {
        // Entries can go below zero, and negative entries are then ignored by the coverage checks
        // and by ForEachConsumedResource.
        this[resourceTypeId] -= resourcesToReduce[resourceTypeId];
      }
    }

    // ---------------
    public void Add(IResourcesRecord resourcesToAdd)
    {
      if (resourcesToAdd == null)
      {
        return;
      }
      foreach (var resourceTypeId in ResourcesSet.Types)
      {
        this[resourceTypeId] += resourcesToAdd[resourceTypeId];
      }
    }

    // ---------------
    public void LimitBy(IResourcesRecord limit)
    {
      if (limit == null)
      {
        return;
      }
      foreach (var resourceTypeId in ResourcesSet.Types)
      {
        // Only entries above the limit are lowered; 8 with a limit of 5 becomes 5, while 3 stays
        // 3.
        if (this[resourceTypeId] > limit[resourceTypeId])
        {
          this[resourceTypeId] = limit[resourceTypeId];
        }
      }
    }

    // ---------------
    public void ForEachConsumedResource(
      Action<ResourceTypeIds, /*Consumed*/long> handler
    )
    {
      // Only positive entries reach the handler, in ascending id order.
      for (ushort i=0; i<ResourcesSet.ResourcesCount; i++)
      {
        if (resources[i] <= 0)
        {
          continue;
        }

        handler((ResourceTypeIds)i, resources[i]);
      }
    }

    // ---------------
    string IResourcesRecord.ToString() => string.Join(";", resources);

    // ------------------------------------------------------------------
  }
}
