/*
 * Implements IDataSerializer by passing the work to TLV, which parses a TLV payload into resources
 * and encodes resources back to bytes.
 */
using System.Collections.Generic;
using System.Reflection;
using log4net;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    public class TLVSerializer : IDataSerializer
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public List<Resource> Deserialize(byte[] buffer, int offset, int bufferLen, int objId, int instance)
        {
            List<Resource> resources = new List<Resource>();
            // The requested instance and -1 are passed to TLV.Parse, which fills the resources
            // list and returns how many bytes it consumed.
            int parsed = TLV.Parse(buffer, offset, bufferLen, (ushort)objId, ref resources, instance, -1);
            // A length mismatch is only logged at debug level, and whatever was parsed is still
            // returned.
            if (parsed != bufferLen)
            {
                Log.Debug($"Received bytes {bufferLen} is not the same as processed bytes {parsed}");
            }
            return resources;
        }

        public byte[] Serialize(List<Resource> resources, out int bytesUsed, int instance)
        {
            // The instance argument is not passed on, so the TLV encoding depends only on the
            // resources.
            return TLV.Serialize(resources, out bytesUsed);
        }
    }
}
