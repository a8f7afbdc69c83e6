/*
 * Converts a raw single-value payload to and from one Resource. The data type looked up in
 * ResourceDefTable decides the encoding: byte arrays use Base64 text, and every other type uses
 * UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    public class SingleResourceSerializer : IDataSerializer
    {
        public List<Resource> Deserialize(byte[] buffer, int offset, int bufferLen, int objId, int rId)
        {
            List<Resource> res = new List<Resource>();
            var type = ResourceDefTable.Instance.GetDataType(objId, rId);

            string value = type == DataType.ByteArrayData ? Convert.ToBase64String(buffer, offset, bufferLen) : Encoding.UTF8.GetString(buffer, offset, bufferLen);
            // The resource is named objId_rId, so object 3, resource 9 becomes "3_9".
            var r = new Resource($"{objId}_{rId}");
            r.SetValue(value, type);
            res.Add(r);
            return res;
        }

        public byte[] Serialize(List<Resource> resources, out int bytesUsed, int instance=-1 )
        {
            byte[] res = null;
            bytesUsed = 0;
            
            // Anything other than exactly one resource returns null with bytesUsed 0. The instance
            // argument plays no part here.
            if (resources==null || resources.Count != 1)
            {
                return null;
            }

            var r = resources[0];
            res =r.Type == DataType.ByteArrayData ? Convert.FromBase64String(r.Value) : Encoding.UTF8.GetBytes(r.Value);
            bytesUsed = res.Length;
            return res;
        }
    }
}
