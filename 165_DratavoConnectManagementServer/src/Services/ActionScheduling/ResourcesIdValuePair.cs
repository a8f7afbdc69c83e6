/*
 * Pairs one resource type id with its amount for building ResourcesCollection instances.
 */
using Dratavo.Connect.Common.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
  public record struct ResourcesIdValuePair(ResourceTypeIds ResourceTypeId, long Value);
}
