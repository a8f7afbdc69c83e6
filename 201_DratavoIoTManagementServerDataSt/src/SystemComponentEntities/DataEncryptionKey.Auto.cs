using Dratavo.IoT.Common;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    /// <summary>
    /// Structure for holding a data encryption key.
    /// </summary>
    public class DataEncryptionKey : IDatabaseEntity
    {

        public int Id
        {
            get; set;
        }

        /// <summary>
        /// Unique ID of encryption key
        /// </summary>
        public string Name
        {
            get; set;
        }

        /// <summary>
        /// The data encrption key
        /// </summary>
        public string Value
        {
            get; set;
        }


    }
}
