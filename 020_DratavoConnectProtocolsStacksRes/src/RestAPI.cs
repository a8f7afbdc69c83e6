/*
 * Describes a REST API: connection and OAuth settings, the message definitions inherited from
 * BaseApiDefinitions, and webhook definitions keyed by name. Lookups by RequestProcessingFlag scan
 * MessageDefinitionsById in enumeration order, and an index-based variant walks every match in
 * turn. After deserialization, OnDeserialized runs through [OnDeserialized] for a data-contract
 * serializer or through IJsonOnDeserialized for System.Text.Json. It precomputes one
 * JsonSerializerOptions per webhook definition, so SortedWhrConverterSerializerOptions stays null
 * until it has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Serilog;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using Dratavo.Connect.Protocols.Utilities.PADefinitions;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Utilities
{
    public class RestAPI : BaseApiDefinitions<ReqRespDefinition>, IJsonOnDeserialized
    {
        public string Id { get; set; }
        public string Description { get; set; }
        //by default the outbound connection of STOMP in REST protocol definitions is  webSocket in RestProtocolStack.RestStack class.
        //but some customer's definitions use other transports such as tlsclient/tcpclient
        public ConnectionType ConnectionType { get; set; } = ConnectionType.WebSocket;
        public string Host { get; set; }
        public ApiType ApiType { get; set; }
        public AuthorizationType AuthorizationType { get; set; }
        public string OAuthApiKey { get; set; }
        public string OAuthSecret { get; set; }
        public string OAuthRedirectUrl { get; set; }
        public string APIVersion { get; set; }
        public string ConnectionStatusPropertyPath { get; set; }
        public string ConnectionStatusPropertyValue { get; set; }

        public string DefinitionsContentType { get; set; } = "application/json";
        /// <summary>
        /// Ordered by descending PropertyInterpreters count, and replaced with a new list on every
        /// OnDeserialized call rather than appended to.
        /// </summary>
        public List<(JsonSerializerOptions Options, WhrMsgDefinition def)> SortedWhrConverterSerializerOptions { get; private set; }
        /// <summary>
        /// Populate makes System.Text.Json fill this existing dictionary, which is needed because
        /// the property has no setter.
        /// </summary>
        [JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
        public Dictionary<string, WhrMsgDefinition> WhrDefinitionsById { get; } = new Dictionary<string, WhrMsgDefinition>();


        public Dictionary<PrinterDefId, ReqRespDefinition> GenericTcpPrinterDefs { get; set; }
        /// <summary>
        /// Returns the first definition with the flag, or null when none has it.
        /// </summary>
        public ReqRespDefinition GetMessageDef(RequestProcessingFlag flag)
        {
            GetMessageDef(flag, out var msgDefs, 0);
            return msgDefs;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when alertName is already present.
        /// </summary>
        public void AddWhrDefinition(string alertName, WhrMsgDefinition def) => WhrDefinitionsById.Add(alertName, def);
        public bool TryGetWhrDefinition(string alertName, out WhrMsgDefinition def) => WhrDefinitionsById.TryGetValue(alertName, out def);
        
        public bool TryGetMessageDef(RequestProcessingFlag flag, out ReqRespDefinition msgDefs) => GetMessageDef(flag, out msgDefs, 0) != -1;
        
        public List<ReqRespDefinition> GetAllMessageDefs(RequestProcessingFlag flag) => MessageDefinitionsById.Values.Where(x => x.RequestProcessing == flag).ToList();

        /// <summary>
        /// Returns the match's absolute position, not its offset from skip, so passing the result
        /// plus one finds the next match. For flags [A, B, A] and flag A: skip 0 returns 0, skip 1
        /// returns 2, and skip 3 returns -1 with msgDefs null.
        /// </summary>
        public int GetMessageDef(RequestProcessingFlag flag, out ReqRespDefinition msgDefs, int skip)
        {
            msgDefs = null;
            var skipLocal = skip;
            foreach (var definition in MessageDefinitionsById.Values.Skip(skip))
            {
                if (definition.RequestProcessing == flag)
                {
                    msgDefs = definition;
                    return skipLocal;
                }

                skipLocal++;
            }

            return -1;
        }

        public string Serialize()
        {
            return SerializationHelper.Serialize(this);
        }

        /// <summary>
        /// Builds the webhook serializer options, ordered so that definitions with the most property interpreters come first
        /// </summary>
        /// <param name="ctx"></param>
        [OnDeserialized]
        public void OnDeserialized(StreamingContext ctx)
        {
            try
            {
                // The list is assigned before the loop, so a failure part-way leaves it holding
                // the options built so far rather than null.
                SortedWhrConverterSerializerOptions = new(WhrDefinitionsById.Count);
                foreach (var def in WhrDefinitionsById.Values.OrderByDescending(w => w.PropertyInterpreters.Count))
                {
                    // The argument is the static JsonSerializerOptions field, not the type. Each
                    // definition gets its own copy of the shared defaults, so adding a converter
                    // never changes them.
                    var option = new JsonSerializerOptions(JsonSerializerOptions)
                    {
                        Converters = { new WebhookConverter(def.PropertyInterpreters, def.Name, def.IsSubscriberIdRequired) }
                    };
                    SortedWhrConverterSerializerOptions.Add(new (option, def));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to initialize converters for {S}, {Description1}", Id, Description);
            }
        }
        // System.Text.Json calls this hook (it does not honour [OnDeserialized]).
        void IJsonOnDeserialized.OnDeserialized() => OnDeserialized(default);
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;
    }
}
