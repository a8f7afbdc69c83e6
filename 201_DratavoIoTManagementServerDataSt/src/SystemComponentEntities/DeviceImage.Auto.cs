/*
 * Stores one image as raw bytes with a name, content id and content type, an optional device type
 * id and a DisplayedOn value. Because Content is a byte array, the whole image is held in memory
 * with the record.
 */
using Dratavo.IoT.Common;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public class DeviceImage : IDatabaseEntity
    {

        public int Id
        {
            get; set;
        }

        public string Name
        {
            get; set;
        }

        public byte[] Content
        {
            get; set;
        }

        public string ContentId
        {
            get; set;
        }

        public string ContentType
        {
            get; set;
        }

        public int? DeviceTypeId
        {
            get; set;
        }

        public DisplayedOn DisplayedOn
        {
            get; set;
        }

    }

}
