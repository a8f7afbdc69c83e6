/*
 * Request message parsed from JSON, whose body carries a command name, an underscore-separated
 * target path and a JSON object of resource values. The ID getters split Destination, or Path when
 * Destination is null, at underscores and read the object, instance or resource position.
 * GetOperation maps the command name onto MessageType, and GetResources turns each property of the
 * resource object into a Resource typed through ResourceDefTable.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    public class RequestMessage : Message
    {
        [JsonProperty(PropertyName = "body")]
        public Body Bd { get; set; }
        public class Body
        {
            public string Attribute { get; set; }
            public string Command { get; set; }
            public string Destination { get; set; }
            public string Path { get; set; }
            public JObject Resource { get; set; }
        }

        public static RequestMessage Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<RequestMessage>(json);
        }

        public string GetAttribute()
        {
            return Bd.Attribute;
        }

        public int GetObjectId()
        {
            return ParseId(0);
        }

        public int GetObjectInstance()
        {
            return ParseId(1);
        }

        public int GetOperation()
        {
            var operation = -1;
            // Returns -1 when Command is missing or names no MessageType member; Enum.TryParse
            // here is case-sensitive and also accepts numeric strings.
            if (Bd.Command == null) return operation;
            MessageType messageType;
            if (Enum.TryParse(Bd.Command, out messageType))
            {
                operation = (int)messageType;
            }
            return operation;
        }

        public string GetResource()
        {
            // Gives the resource object's JSON text, or null when the body has none.
            return Bd.Resource?.ToString();
        }

        public int GetResourceId()
        {
            return ParseId(2);
        }

        public List<Resource> GetResources()
        {
            if (Bd.Resource == null) return null;
            var resources = new List<Resource>();
            var properties = Bd.Resource.Properties();
            var objectId = GetObjectId();

            foreach (var property in properties)
            {
                // A property named 5_2 means resource 5, instance 2; a plain name such as 5 means
                // resource 5 with instance -1.
                var ids = property.Name.Split('_');
                DataType type;
                var resourceId = -1;
                var resourceInstance = -1;
                if (property.Name.Contains("_"))
                {
                    // A non-numeric resource part gives -1, so the request is rejected below; a
                    // non-numeric instance part becomes 0.
                    if (!int.TryParse(ids[0], out resourceId)) resourceId = -1;
                    int.TryParse(ids[1], out resourceInstance);
                }
                else
                {
                    if (!int.TryParse(property.Name, out resourceId)) resourceId = -1;
                }

                if (resourceId != -1)
                {
                    type = ResourceDefTable.Instance.GetDataType(objectId, resourceId);
                }
                else
                {
                    // One unreadable property name makes the whole call return null, and the
                    // resources collected so far are dropped.
                    return null;
                }

                var resource = new Resource(objectId, resourceId, resourceInstance);
                // The value is kept as trimmed text, with the type defined for this object and
                // resource, or DataType.Unknown if none is defined.
                resource.SetValue(property.Value.ToString().Trim(), type);
                resources.Add(resource);
            }

            return resources;
        }

        private int ParseId(int index)
        {
            var id = -1;
            // Destination takes precedence over Path, and with both null every ID is -1; for
            // 3_0_1, ParseId(0), (1) and (2) give 3, 0 and 1.
            if (Bd.Path == null && Bd.Destination == null) return id;
            var ids = (Bd.Destination ?? Bd.Path).Split('_');
            if (ids.Length > index)
            {
                // A present but non-numeric part gives 0, because TryParse sets the out value to 0
                // on failure; a missing position stays -1.
                int.TryParse(ids[index], out id);
            }
            return id;
        }
    }
}
