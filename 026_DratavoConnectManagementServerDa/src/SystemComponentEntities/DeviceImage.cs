/*
 * Database row holding an image's bytes with its content id and type, optionally tied to a device
 * type, plus a DisplayedOn setting.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    public class DeviceImage : IDatabaseEntity
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public byte[] Content { get; set; }
        public string ContentId { get; set; }
        public string ContentType { get; set; }
        public int? DeviceTypeId { get; set; }
        public DisplayedOn DisplayedOn { get; set; }
    }
}
