/*
 * Turns server-list JSON fields into ServerInfo lists, hands them to a caller-supplied processor
 * and returns the processor's result.
 */
using System.Text.Json.Nodes;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Json;

namespace Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

public static class SyncServerListMessageProcessingHelper
{
    private static readonly System.Text.Json.JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

    public static bool ProcessMsListMessage(JsonNode res, uint transactionId, Func<IEnumerable<ServerInfo>, bool> newMsListProcessor)
    {
        // Missing fields become empty strings, which parse to an empty list.
        var msList = res?.GetValueOrDefault<string>("ManagementServersList", JsonSerializerOptions) ?? "";
        var boss = res?.GetValueOrDefault<string>("ManagementServerBoss", JsonSerializerOptions) ?? "";

        var newMsList = ParseServerInfoList(msList);
        if (!string.IsNullOrEmpty(boss))
        {
            var hostAndPort = boss.Trim().Split(':');
            // The boss is appended as its own entry with IsBoss true. For example, list "a:1,b:2"
            // with boss "b:2" yields a:1, b:2 and a second b:2 marked as boss.
            newMsList.Add(new ServerInfo(hostAndPort[0].Trim(), int.Parse(hostAndPort[1]), true));
        }

        return newMsListProcessor(newMsList);
    }

    public static bool ProcessPsListMessage(JsonNode res, uint transactionId, Func<IEnumerable<ServerInfo>, bool> newPsListProcessor)
    {
        var psList = res?.GetValueOrDefault<string>("PrintServersList", JsonSerializerOptions) ?? string.Empty;

        // Every parsed print server entry is created with IsBoss set to true.
        var newPsList = ParseServerInfoList(psList, true);
        return newPsListProcessor(newPsList);
    }

    private static List<ServerInfo> ParseServerInfoList(string serverInfoListText, bool boss = false)
    {
        List<ServerInfo> serverInfoList = new List<ServerInfo>();
        foreach (var server in serverInfoListText.Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            // Entries that don't split into exactly a host and an integer port, such as "a" or
            // "a:x", are skipped without notice.
            var hostAndPort = server.Trim().Split(':', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (hostAndPort.Length == 2 && int.TryParse(hostAndPort[1], out var port))
            {
                serverInfoList.Add(new ServerInfo(hostAndPort[0], port, boss));
            }
        }

        return serverInfoList;
    }
}
