// Stand-in for the device-management (MobiControl) server: only the REST routes this project's programs call.
// The remote-control server (024) reads a device's remote-control permissions, the ERG proxy (190) a device's
// compliance, the HelpDesk account module (241, through 234's client) signs a user in at api/token and reads
// oauth/userinfo and the user's groups. Each answer is looked up per request in the data file (DataFile):
// an unknown device or user gets 404, a wrong password the token route's 400 invalid_grant.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();
string dataFile = Path.Combine(app.Environment.ContentRootPath, app.Configuration["DataFile"]);
var readOptions = new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
// Access token -> (user name, console session id) of the sign-ins this server granted.
var sessions = new ConcurrentDictionary<string, (string User, string SessionId)>();

Data Read() => JsonSerializer.Deserialize<Data>(File.ReadAllText(dataFile), readOptions);
IResult NotFound(string message) => Results.Json(new { ErrorCode = 0, Message = message }, statusCode: 404);
string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));

// The console and its REST API live under /MobiControl/; the ERG proxy's settings name the server root.
app.UsePathBase("/MobiControl");
app.UseRouting();

IResult Permissions(string id) => Read().Devices.TryGetValue(id, out var device)
    ? Results.Json(new { device.RemoteControlPermissions })
    : NotFound($"Device '{id}' not found");
app.MapGet("/api/devices/{id}/remotecontrol/permissions", Permissions);
app.MapGet("/api/private/devices/{id}/remotecontrol/permissions", Permissions);

app.MapGet("/api/devices/{id}/compliance", (string id) => Read().Devices.TryGetValue(id, out var device)
    ? Results.Json(new
    {
        ComplianceItems = new[]
        {
            new { ComplianceType = "IsEnabled", ComplianceValue = device.IsEnabled },
            new { ComplianceType = "IsEnrolled", ComplianceValue = device.IsEnrolled },
        },
    })
    : NotFound($"Device '{id}' not found"));

// OAuth password grant (the client's Basic credentials are not checked).
app.MapPost("/api/token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (form["grant_type"] != "password")
    {
        return Results.Json(new { error = "unsupported_grant_type" }, statusCode: 400);
    }
    string name = form["username"];
    if (name == null || !Read().Users.TryGetValue(name, out var user) || user.Password != form["password"])
    {
        return Results.Json(new { error = "invalid_grant", error_description = "The user name or password is incorrect." }, statusCode: 400);
    }
    string token = NewToken();
    sessions[token] = (name, NewToken());
    return Results.Json(new { access_token = token, token_type = "bearer", expires_in = 3600, refresh_token = NewToken() });
});

app.MapGet("/oauth/userinfo", (HttpRequest request) =>
{
    string header = request.Headers.Authorization;
    if (header == null || !header.StartsWith("Bearer ") || !sessions.TryGetValue(header.Substring(7), out var session)
        || !Read().Users.TryGetValue(session.User, out var user))
    {
        return Results.Unauthorized();
    }
    return Results.Json(new { Name = session.User, Domain = user.Domain, McSessionId = session.SessionId });
});

// The client escapes the user name twice ("domain\name"); routing takes one escape off.
app.MapGet("/api/security/users/{name}/groups", (string name) =>
{
    name = Uri.UnescapeDataString(name);
    foreach (var (userName, user) in Read().Users)
    {
        if (name == userName || name == user.Domain + "\\" + userName)
        {
            return Results.Json(user.Groups.Select(group => new { Name = group, GroupKind = "Application" }));
        }
    }
    return NotFound($"User '{name}' not found");
});

app.Run();

internal sealed class Data
{
    public Dictionary<string, Device> Devices { get; set; } = new();

    public Dictionary<string, User> Users { get; set; } = new();
}

internal sealed class Device
{
    public long RemoteControlPermissions { get; set; }

    public bool IsEnabled { get; set; }

    public bool IsEnrolled { get; set; }
}

internal sealed class User
{
    public string Password { get; set; }

    public string Domain { get; set; } = "";

    public List<string> Groups { get; set; } = new();
}
