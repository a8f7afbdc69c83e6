/*
 * Wraps a Microsoft Graph client that signs in with an app's client secret and offers three calls:
 * a user's group memberships, a user's app role assignments, and a connectivity probe. The two
 * user calls time the Graph request and log the elapsed time at debug level. They return an empty
 * list instead of null when Graph sends back no values.
 */
using System.Diagnostics;
using System.Reflection;
using Azure.Identity;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace Dratavo.Connect.ManagementServer.Services.Communication;

public class GraphConnection
{
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// The ".default" scope asks for whatever application permissions the app registration has been
    /// granted, which the client-credential flow requires.
    /// </summary>
    private static readonly string[] Scopes = ["https://graph.microsoft.com/.default"];

    private readonly GraphServiceClient graph;

    public GraphConnection(string tenantId, string clientId, string clientSecret)
    {
        var credential = new ClientSecretCredential(tenantId, clientId, clientSecret);
        this.graph = new GraphServiceClient(credential, scopes: Scopes);
    }

    public async Task<List<Group>> GetUserGroupsByUserIdAsync(string userId)
    {
        var stopwatch = Stopwatch.StartNew();

        // https://learn.microsoft.com/en-us/graph/api/user-list-memberof?view=graph-rest-1.0&tabs=http
        var groupsCollection = await this.graph.Users[userId].MemberOf.GetAsync();

        stopwatch.Stop();
        Log.Debug("Graph Api call to get user groups took: {StopwatchElapsed}", stopwatch.Elapsed);

        // MemberOf returns general directory objects, so OfType keeps only the entries that are
        // Group instances and drops every other type.
        return groupsCollection?.Value == null
            ? []
            : groupsCollection.Value.OfType<Group>().ToList();
    }

    public async Task<List<AppRoleAssignment>> GetUserRolesByUserIdAsync(string userId)
    {
        var stopwatch = Stopwatch.StartNew();

        var rolesCollection = await this.graph.Users[userId].AppRoleAssignments.GetAsync();

        stopwatch.Stop();
        Log.Debug("Graph Api call to get user app roles took: {StopwatchElapsed}", stopwatch.Elapsed);

        return rolesCollection?.Value == null ? new List<AppRoleAssignment>() : rolesCollection.Value;
    }

    public async Task<bool> CheckConnectivity()
    {
        try
        {
            // Asks for at most five groups so the probe stays cheap. Any exception, such as bad
            // credentials or no network, is logged and turned into false instead of being thrown.
            _ = await this.graph.Groups.GetAsync((config) =>
            {
                config.QueryParameters.Top = 5;
            });

            Log.Debug("Graph API Connection successful");
            return true;
        }
        catch (Exception e)
        {
            Log.Warning(e, "Graph API Connection failed");
            return false;
        }
    }
}
