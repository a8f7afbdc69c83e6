/*
 * Holds an activity id with an optional action id and target id, either of which may be null.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

public class LinkObjectsDto
{
    public Guid ActivityId { get; set; }
    public int? ActionId { get; set; }
    public int? TargetId { get; set; }
}
