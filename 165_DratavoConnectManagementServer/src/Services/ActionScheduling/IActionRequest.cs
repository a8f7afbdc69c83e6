/*
 * Base request contract: every request exposes its request type id.
 */
namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

public interface IActionRequest
{
    RequestTypeIds RequestTypeId { get; }
}
