// Stand-in for the AWS Systems Manager parameter store: its JSON API (POST /, X-Amz-Target) for the one action
// this project calls, GetParameter (058's CryptoProviderFactory reads the key that protects the broker's
// settings). Each parameter is looked up per request in the data file (DataFile); an unknown name gets the
// service's 400 ParameterNotFound, which the AWS SDK raises as ParameterNotFoundException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

const string ContentType = "application/x-amz-json-1.1";
var app = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory }).Build();
string dataFile = Path.Combine(app.Environment.ContentRootPath, app.Configuration["DataFile"]);
var readOptions = new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

IResult Error(string type, string message) => Results.Json(new Dictionary<string, string> { ["__type"] = type, ["message"] = message }, JsonSerializerOptions.Default, ContentType, 400);

app.MapPost("/", async (HttpRequest request) =>
{
    if (request.Headers["X-Amz-Target"] != "AmazonSSM.GetParameter")
    {
        return Error("InvalidAction", $"{request.Headers["X-Amz-Target"]} is not served here");
    }
    using var body = await JsonDocument.ParseAsync(request.Body);
    string name = body.RootElement.TryGetProperty("Name", out var value) ? value.GetString() : null;
    var parameters = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(dataFile), readOptions)["Parameters"];
    if (name == null || !parameters.TryGetValue(name, out string parameter))
    {
        return Error("ParameterNotFound", $"Parameter {name} not found.");
    }
    return Results.Json(new { Parameter = new { Name = name, Type = "SecureString", Value = parameter, Version = 1, DataType = "text" } }, JsonSerializerOptions.Default, ContentType);
});

app.Run();
