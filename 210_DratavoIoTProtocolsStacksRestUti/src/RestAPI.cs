/*
 * Holds the settings of one REST API (host, authorization, version, content type) and its list of
 * request/response definitions, and looks those definitions up. Every lookup scans Definitions in
 * order and returns the first match, either by name or by request-processing flag. The flag lookup
 * with a skip count returns the match's index in the full list, so passing index + 1 back as skip
 * walks each definition with that flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    public class RestAPI
    {
        private static readonly log4net.ILog Log =
                log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public const string JSONContentType = "application/json";
        public const string XMLContentType = "application/xml";

        public string Id { get; set; }
        public string Description { get; set; }
        public string Host { get; set; }

        public ApiType ApiType { get; set; }

        public AuthorizationType AuthorizationType { get; set; }
        public string OAuthApiKey { get; set; }
        public string OAuthSecret { get; set; }
        public string OAuthRedirectUrl { get; set; }

        public List<ReqRespDefinition> Definitions { get; set; }

        public string APIVersion { get; set; }
        public string DefinitionsContentType { get; set; } = RestAPI.JSONContentType;

        public ReqRespDefinition GetMessageDef(string msgId)
        {
            foreach (ReqRespDefinition msgDef in Definitions)
            {
                // Exact, case-sensitive comparison; the first definition whose Name matches wins,
                // and null comes back when none does.
                if (msgDef.Name.Equals(msgId))
                {
                    return msgDef;
                }
            }
            return null;
        }

        public ReqRespDefinition GetMessageDef(RequestProcessingFlag flag)
        {
            // Searches from the start and discards the index, so only the first definition with
            // this flag is returned.
            GetMessageDef(flag, out ReqRespDefinition result, 0);
            return result;
        }

        /// <summary>
        /// Gets the message definition.
        /// </summary>
        /// <param name="flag">The flag.</param>
        /// <param name="msgDefs">The message defs.</param>
        /// <param name="skip">The skip.</param>
        /// <returns>The index of the found definition, or -1 if none matches.</returns>
        public int GetMessageDef(RequestProcessingFlag flag, out ReqRespDefinition msgDefs, int skip)
        {
            msgDefs = null;
            // Counting starts at skip so the returned index refers to the whole list: with skip 2,
            // a match on the second element scanned returns 3.
            int index = skip;
            foreach (ReqRespDefinition msgDef in Definitions.Skip(skip))
            {
                if (msgDef.RequestProcessing == flag)
                {
                    msgDefs = msgDef;
                    return index;
                }
                index++;
            }
            return -1;
        }
    }
}
