/*
 * Describes what an action does when it fails: a reaction and, for retries, a reaction once
 * retries run out, an attempt limit and an optional go-to index.
 */
using System.Text.Json.Serialization;

#pragma warning disable 169
#pragma warning disable 649
#pragma warning disable IDE1006
#pragma warning disable IDE0051

namespace Dratavo.IoT.ManagementServer.Rules.Engine2.JsonDefinitions
{
    internal class ActionFlowDef
    {
        public ActionFailFlowDef? onFail;
    }

    internal class ActionFailFlowDef
    {
        public ActionFailReactionDef reaction;
        public ActionRetryFailReactionDef? retryFailReaction;
        public int? retryAttemptLimit;
        public int? goToIndex;
    }
}
