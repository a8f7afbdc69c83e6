/*
 * A device response that carries either an error text or a numeric status, plus optional resources
 * and link data. Its JSON shape comes entirely from ResourceJsonConverter, not from property
 * attributes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    public class ResponseMessage : Message
    {
        public ResponseMessage(string messageId)
        {
            MessageId = messageId;
        }

        public string ErrorMsg { get; set; }
        public string LinkData { get; set; }
        public List<Resource> Resource { get; set; }

        public int Status { get; set; }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this, Formatting.None,
                new JsonConverter[] { new ResourceJsonConverter(typeof(ResponseMessage)) });
        }
    }
}
