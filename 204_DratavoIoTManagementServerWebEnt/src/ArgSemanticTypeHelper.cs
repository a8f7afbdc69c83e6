using System.Collections.Generic;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    /// <summary>
    /// Provides helper methods for Arg Semantic Type
    /// </summary>
    public static class ArgSemanticTypeHelper
    {
        /// <summary>
        /// Enumeration order decides the result when a value holds several flags: the first key
        /// whose bits are all present wins. Insertion order is kept only while no entries are
        /// removed.
        /// </summary>
        private static Dictionary<SemanticEngine.Parser.ArgSemanticType, ArgSemanticType> ArgSemanticTypeMap = new Dictionary<SemanticEngine.Parser.ArgSemanticType, ArgSemanticType>
        {
            { SemanticEngine.Parser.ArgSemanticType.GenericClient, ArgSemanticType.Generic_Client },
            { SemanticEngine.Parser.ArgSemanticType.MqttClient, ArgSemanticType.Mqtt_Client },
            { SemanticEngine.Parser.ArgSemanticType.MqttServerRoot, ArgSemanticType.Mqtt_Server_Root },
            { SemanticEngine.Parser.ArgSemanticType.ConnectFileStoreClient, ArgSemanticType.Connect_FileStore_Client },
            { SemanticEngine.Parser.ArgSemanticType.ConnectFileStoreServerRoot, ArgSemanticType.Connect_FileStore_Server_Root },
            { SemanticEngine.Parser.ArgSemanticType.ConnectFileStoreServerRootPushFile, ArgSemanticType.Connect_FileStore_Server_Root_PushFile },
            { SemanticEngine.Parser.ArgSemanticType.ConnectRoot, ArgSemanticType.Connect_Root },
            { SemanticEngine.Parser.ArgSemanticType.RegistryClient, ArgSemanticType.Registry_Client },
            { SemanticEngine.Parser.ArgSemanticType.RegistryServiceRoot, ArgSemanticType.Registry_Service_Root },
            { SemanticEngine.Parser.ArgSemanticType.CertificateKey, ArgSemanticType.Certificate_key },
            { SemanticEngine.Parser.ArgSemanticType.WifiClient, ArgSemanticType.Wifi_Client },
            { SemanticEngine.Parser.ArgSemanticType.EthernetClient, ArgSemanticType.Ethernet_Client },
            { SemanticEngine.Parser.ArgSemanticType.HttpServer, ArgSemanticType.Http_Server },
            { SemanticEngine.Parser.ArgSemanticType.LogsPurpose, ArgSemanticType.Logs_Purpose },
            { SemanticEngine.Parser.ArgSemanticType.Certificate, ArgSemanticType.Certificate }
        };

        /// <summary>
        /// Converts the <see cref="Dratavo.IoT.SemanticEngine.Parser.ArgSemanticType"/> to <see cref="ArgSemanticType"/>
        /// </summary>
        /// <param name="semanticType"></param>
        /// <returns></returns>
        public static ArgSemanticType ConvertToArgSemanticTypeView(SemanticEngine.Parser.ArgSemanticType? semanticType)
        {
            if (semanticType == null) return ArgSemanticType.Not_Set;

            var semanticFlag = semanticType.Value;
            foreach (var map in ArgSemanticTypeMap)
            {
                // HasFlag is true for a zero key, so any key equal to zero would match every value
                // and shadow the entries after it.
                if (semanticFlag.HasFlag(map.Key))
                {
                    return map.Value;
                }
            }

            // Reached when no mapped flag is present in the value.
            return ArgSemanticType.Not_Set;
        }
    }
}
