/*
 * Declares the OAuth workflow for protocol actions. It handles the provider callback carrying code
 * and state, builds and sends authentication info from settings, turns OAuth info and a code into
 * parser objects, and runs the flow for a protocol action.
 */
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Rest.Utilities;
using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.IoT.ManagementServer.Services
{
    public interface IOauthService
    {
        Task ProcessOauthCallBack(ApplicationDbContext dbContext, string code, string state);
        Task CreateAndSendAuthenticationInfoAsync(
            ApplicationDbContext dbContext,
            SettingsNG settings, 
            OauthInfo oauthInfo);
        List<BaseParserObject> GetOauthSettingsAndDefinitions(OauthInfo oauthInfo, string code);
        Task<Dictionary<string, string>> ExecuteOauthWorkFlow(ApplicationDbContext dbContext, int protocolId, int protocolAdapterId, Action action, RestAPI restApiDef, int? userId);
    }

}
