/*
 * Holds the description of one REST API: host and version, authorization and OAuth settings,
 * connection-status rules, the message definitions inherited from BaseApiDefinitions, and webhook
 * definitions keyed by alert name. Callers find a message definition by its RequestProcessingFlag,
 * taking the first match in the enumeration order of MessageDefinitionsById. After deserialization
 * OnDeserialized prepares one JsonSerializerOptions per webhook definition, each carrying its own
 * WebhookConverter, ordered by PropertyInterpreters count with the largest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json;
using Serilog;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser;
using Dratavo.IoT.Protocols.Utilities.PADefinitions;
using MethodBase = System.Reflection.MethodBase;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    public class RestAPI : BaseApiDefinitions<ReqRespDefinition>
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;


        public string Id { get; set; }

        public string Description { get; set; }

        public string Host { get; set; }

        public ApiType ApiType { get; set; }

        public AuthorizationType AuthorizationType { get; set; }

        public string OAuthApiKey { get; set; }

        public string OAuthSecret { get; set; }

        public string OAuthRedirectUrl { get; set; }

        public string APIVersion { get; set; }

        /// <summary>
        /// XPath or Json path to the connection status
        /// </summary>
        public string ConnectionStatusPropertyPath { get; set; }

        /// <summary>
        /// This may be a RegEx that has to match this property
        /// </summary>
        public string ConnectionStatusPropertyValue { get; set; }

        public string DefinitionsContentType { get; set; } = "application/json";

        public Dictionary<string, WhrMsgDefinition> WhrDefinitionsById { get; } = new Dictionary<string, WhrMsgDefinition>();

        /// <summary>
        /// Stays null until OnDeserialized runs.
        /// </summary>
        public List<(JsonSerializerOptions serializerOptions, WhrMsgDefinition msgDefinition)> SortedWhrConverterSerializerOptions { get; private set; }

        public ReqRespDefinition GetMessageDef(RequestProcessingFlag flag)
        {
            GetMessageDef(flag, out var msgDefs, 0);
            return msgDefs;
        }

        public void AddWhrDefinition(string alertName, WhrMsgDefinition def)
        {
            // Dictionary.Add throws ArgumentException if alertName is already present, so each
            // alert name maps to exactly one definition.
            WhrDefinitionsById.Add(alertName, def);
        }

        public bool TryGetWhrDefinition(string alertName, out WhrMsgDefinition def)
        {
            return WhrDefinitionsById.TryGetValue(alertName, out def);
        }

        public bool TryGetMessageDef(RequestProcessingFlag flag, out ReqRespDefinition msgDefs)
        {
            return GetMessageDef(flag, out msgDefs, 0) != -1;
        }

        /// <summary>
        /// skip is both the number of values passed over and the starting index, so the returned
        /// index is absolute: with skip 2 and the third value matching, it returns 2. It returns -1
        /// with msgDefs null when nothing from skip onward matches, and a caller can resume from
        /// the returned index plus one.
        /// </summary>
        public int GetMessageDef(RequestProcessingFlag flag, out ReqRespDefinition msgDefs, int skip)
        {
            msgDefs = null;
            var index = skip;
            foreach (var definition in MessageDefinitionsById.Values.Skip(skip))
            {
                if (definition.RequestProcessing == flag)
                {
                    msgDefs = definition;
                    return index;
                }

                index++;
            }

            return -1;
        }

        public string Serialize()
        {
            return SerializationHelper.Serialize(this);
        }

        [OnDeserialized]
        public void OnDeserialized(StreamingContext ctx)
        {
            try
            {
                SortedWhrConverterSerializerOptions = new List<(JsonSerializerOptions, WhrMsgDefinition)>(WhrDefinitionsById.Count);
                // Sorting by descending PropertyInterpreters count puts definitions with the most
                // interpreters first; ties keep dictionary order because OrderByDescending is
                // stable.
                foreach (var def in WhrDefinitionsById.Values.OrderByDescending(w => w.PropertyInterpreters.Count))
                {
                    // Each definition gets its own copy of the shared default options, because a
                    // converter added to the shared instance would apply to every definition.
                    var jso = new JsonSerializerOptions(JsonSerializerOptions);
                    jso.Converters.Add(new WebhookConverter(def.PropertyInterpreters, def.Name, def.IsSubscriberIdRequired));
                    SortedWhrConverterSerializerOptions.Add((jso, def));
                }
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, leaving the list with only the options
                // built before the failure.
                Log.Error(e, "Failed to initialize converters for {S}, {Description1}", Id, Description);
            }
        }
    }
}
