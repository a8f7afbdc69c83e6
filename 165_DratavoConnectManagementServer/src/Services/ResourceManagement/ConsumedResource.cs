/*
 * A resource type paired with an amount, as a value-type record.
 */
using Dratavo.Connect.Common.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement;

public record struct ConsumedResource(ResourceTypeIds TypeId, long Value);
