/*
 * One row of an inventory summary: a count paired with a manufacturer and a model.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public class InventorySummary
    {
        public string Manufacturer { get; set; }

        public string Model { get; set; }

        public int Count { get; set; }
    }
}
