/*
 * Holds one LWM2M resource value, addressed by object, object instance, resource and resource
 * instance IDs, with its data type looked up in ResourceDefTable at construction. SetValue later
 * replaces both the value and the type. Json.NET writes only Value, since Type is marked ignored
 * and the IDs are private fields.
 */
using Newtonsoft.Json;
using System;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    //This class is Resource structure
    //used by serializer and decoder for
    //storing one or many resource data structures
    //between native and managed codes
    public class Resource
    {
        //-------------------------------------------------------------------
        // members

        private int objId;
        /// <summary>
        /// Set only through SetObjInstance, so it stays 0 until then, while the other IDs default
        /// to -1.
        /// </summary>
        private int objInstance;
        private int resId;
        private int resInstance;

        /// <summary>
        /// A resource instance of -1 means none, and GetName then leaves the suffix out.
        /// </summary>
        public Resource(int oId, int rId, int rInstance = -1)
        {
            resId = rId;
            objId = oId;
            resInstance = rInstance;
            Type = ResourceDefTable.Instance.GetDataType(objId, resId);
        }

        public Resource(string id)
        {
            resId = -1;
            objId = -1;
            resInstance = -1;
            // Parses object_resource[_instance]: 3_0 gives object 3, resource 0 and instance -1,
            // and 3_0_2 adds instance 2. A string without an underscore keeps every ID at -1, and
            // a non-numeric part becomes 0.
            var ids = id.Split('_');
            if (ids.Length > 1)
            {
                int.TryParse(ids[0], out objId);
                int.TryParse(ids[1], out resId);
            }
            if (ids.Length > 2)
            {
                int.TryParse(ids[2], out resInstance);
            }
            Type = ResourceDefTable.Instance.GetDataType(objId, resId);
        }

        //-------------------------------------------------------------------
        // access functions

	    [JsonIgnore]
		public DataType Type { get; set; }
        public string Value { get; private set; }

        public string GetName()
        {
            // Gives 5 for resource 5 alone and 5_2 with instance 2, the same shape that
            // RequestMessage.GetResources parses.
            if (resInstance == -1) return string.Format("{0}", resId);
            return string.Format("{0}_{1}", resId, resInstance);
        }
        public int GetObjId()
        {
            return objId;
        }
        public int GetObjInstance()
        {
            return objInstance;
        }
        public int GetResourceId()
        {
            return resId;
        }
        public int GetResourceInstance()
        {
            return resInstance;
        }

        public void SetObjInstance(int instanceId)
        {
            objInstance = instanceId;
        }

        public void SetValue(string value, DataType type)
        {
            Value = value;
            Type = type;
        }
    }
}
