/*
 * Extension methods that charge or refund a record's amounts to an IResourceMonitor through
 * ChangeResource, passing positive deltas to consume and negated deltas to release. Each method
 * walks only the record's positive entries via ForEachConsumedResource. Per-unit amounts are
 * scaled by count, while base amounts are applied once. A null record is skipped, so nothing
 * changes for it.
 */
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
  // ------------------------------------------------------------------
  public static class ResourcesManagementHelper
  {
    // ---------------
    public static void ConsumeResources(
      this IResourceMonitor resourceMonitor,
      IResourcesRecord resources
      )
    {
      if (resources == null)
      {
        return;
      }

      resources.ForEachConsumedResource(
        (id, price) =>
        {
          resourceMonitor.ChangeResource(id, price);
        }
      );
    }

    // ---------------
    public static void ConsumeResources(
      this IResourceMonitor resourceMonitor,
      int count,
      IResourcesRecord resourcesPerId,
      IResourcesRecord resourcesBase = null
      )
    {
      // Charge per-id resources
      resourcesPerId?.ForEachConsumedResource(
        (id, price) =>
        {
          // Count times price is widened to long; count 4 and price 3 charge 12, and base amounts
          // are charged separately below.
          resourceMonitor.ChangeResource(id, count * price);
        }
      );

      // Charge base resources
      resourcesBase?.ForEachConsumedResource(
        (id, price) =>
        {
          resourceMonitor.ChangeResource(id, price);
        }
      );
    }

    // ---------------
    public static void ReleaseResources(
      this IResourceMonitor resourceMonitor,
      IResourcesRecord resourcesPerId
      )
    {
      if (resourcesPerId == null)
      {
        return;
      }

      resourcesPerId.ForEachConsumedResource(
        (id, price) =>
        {
          // The negated amount undoes the single-record ConsumeResources charge for the same
          // record.
          resourceMonitor.ChangeResource(id, -1 * price);
        }
      );
    }

    // ---------------
    public static void ReleaseResources(
      this IResourceMonitor resourceMonitor,
      int count,
      IResourcesRecord resources
      )
    {
      if (resources == null)
      {
        return;
      }

      resources.ForEachConsumedResource(
        (id, price) =>
        {
          // Count 2 and price 5 release -10 for that resource.
          resourceMonitor.ChangeResource(id, -1 * count * price);
        }
      );
    }

    // ---------------
    public static void ReleaseResources(
      this IResourceMonitor resourceMonitor,
      int count,
      IResourcesRecord resourcesPerId,
      IResourcesRecord resourcesBase = null
      )
    {
      // Release per-id resources
      resourcesPerId?.ForEachConsumedResource(
        (id, price) =>
        {
          // Mirrors the consume overload with a base record, so the same arguments refund exactly
          // what it charged.
          resourceMonitor.ChangeResource(id, -1 * count * price);
        }
      );

      // Release base resources
      resourcesBase?.ForEachConsumedResource(
        (id, price) =>
        {
          resourceMonitor.ChangeResource(id, -1 * price);
        }
      );
    }

    // ---------------
  }
  // ------------------------------------------------------------------
}
