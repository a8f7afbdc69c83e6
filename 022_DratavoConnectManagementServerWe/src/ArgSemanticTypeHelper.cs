/*
 * Translates a nullable parser ArgSemanticType into one view value. It scans a map from parser
 * flags to same-named view values and returns the first entry whose flag HasFlag finds in the
 * input. Null input, or input that matches no entry, yields Not_Set. ActionInputView calls it only
 * after ruling out null and the parser enum's default value.
 */
using System.Collections.Generic;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// Provides helper methods for Arg Semantic Type
    /// </summary>
    public static class ArgSemanticTypeHelper
    {
        /// <summary>
        /// Only the view values listed here, plus Not_Set, can be returned. A parser value with no
        /// entry here converts to Not_Set unless it also carries a listed flag.
        /// </summary>
        private static Dictionary<SemanticEngine.Parser.ArgSemanticType, ArgSemanticType> ArgSemanticTypeMap = new Dictionary<SemanticEngine.Parser.ArgSemanticType, ArgSemanticType>
        {
            { SemanticEngine.Parser.ArgSemanticType.Generic_Client, ArgSemanticType.Generic_Client },
            { SemanticEngine.Parser.ArgSemanticType.Mqtt_Client, ArgSemanticType.Mqtt_Client },
            { SemanticEngine.Parser.ArgSemanticType.Mqtt_Server_Root, ArgSemanticType.Mqtt_Server_Root },
            { SemanticEngine.Parser.ArgSemanticType.Connect_FileStore_Client, ArgSemanticType.Connect_FileStore_Client },
            { SemanticEngine.Parser.ArgSemanticType.Connect_FileStore_Server_Root, ArgSemanticType.Connect_FileStore_Server_Root },
            { SemanticEngine.Parser.ArgSemanticType.Connect_FileStore_Server_Root_PushFile, ArgSemanticType.Connect_FileStore_Server_Root_PushFile },
            { SemanticEngine.Parser.ArgSemanticType.Connect_Root, ArgSemanticType.Connect_Root },
            { SemanticEngine.Parser.ArgSemanticType.Registry_Client, ArgSemanticType.Registry_Client },
            { SemanticEngine.Parser.ArgSemanticType.Registry_Service_Root, ArgSemanticType.Registry_Service_Root },
            { SemanticEngine.Parser.ArgSemanticType.Certificate_key, ArgSemanticType.Certificate_key },
            { SemanticEngine.Parser.ArgSemanticType.Wifi_Client, ArgSemanticType.Wifi_Client },
            { SemanticEngine.Parser.ArgSemanticType.Ethernet_Client, ArgSemanticType.Ethernet_Client },
            { SemanticEngine.Parser.ArgSemanticType.Http_Server, ArgSemanticType.Http_Server },
            { SemanticEngine.Parser.ArgSemanticType.Logs_Purpose, ArgSemanticType.Logs_Purpose },
            { SemanticEngine.Parser.ArgSemanticType.Certificate, ArgSemanticType.Certificate }
        };

        /// <summary>
        /// Converts the <see cref="Dratavo.Connect.SemanticEngine.Parser.ArgSemanticType"/> to <see cref="ArgSemanticType"/>
        /// </summary>
        /// <param name="semanticType"></param>
        /// <returns></returns>
        public static ArgSemanticType ConvertToArgSemanticTypeView(SemanticEngine.Parser.ArgSemanticType? semanticType)
        {
            // Null returns before .Value is read.
            if (semanticType == null) return ArgSemanticType.Not_Set;

            var semanticFlag = semanticType.Value;
            foreach (var map in ArgSemanticTypeMap)
            {
                // HasFlag is true when every bit of the key is set in the input. A value that
                // combines several listed flags therefore still yields just one result: the first
                // matching entry the loop reaches.
                if (semanticFlag.HasFlag(map.Key))
                {
                    return map.Value;
                }
            }

            return ArgSemanticType.Not_Set;
        }
    }
}
