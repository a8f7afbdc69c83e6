using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Protocols.Stacks.Onvif;
using Dratavo.Connect.Protocols.Stacks.Onvif.Utilities;
using Dratavo.Connect.Protocols.Stacks.Onvif.Utilities.Definitions;
using Dratavo.Connect.Protocols.Utilities.PACommon;

namespace Dratavo.Connect.Protocols.Tests;

/// <summary>
/// A small ONVIF protocol definition as the server sends it in InitializeProtocol: the device clock (no
/// credentials) and GetDeviceInformation (UsernameToken digest), both on the camera's device service.
/// </summary>
internal static class OnvifDefinitions
{
    public const string ApiId = "onvif-cameras";

    /// <summary>
    /// {0} takes the header (empty for the unauthenticated clock request), {1} the body.
    /// </summary>
    private const string Envelope = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\">{0}<s:Body>{1}</s:Body></s:Envelope>";
    /// <summary>
    /// The placeholders use parentheses rather than braces so string.Format leaves them alone;
    /// EnvelopeParams fills (user), (digest), (nonce) and (created).
    /// </summary>
    private const string Security =
        "<s:Header><Security xmlns=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\"><UsernameToken>" +
        "<Username>(user)</Username><Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordDigest\">(digest)</Password>" +
        "<Nonce EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">(nonce)</Nonce>" +
        "<Created xmlns=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">(created)</Created>" +
        "</UsernameToken></Security></s:Header>";

    public static OnvifApi Build()
    {
        var api = new OnvifApi { Id = ApiId, ApiVersion = "1" };
        // Sent without the Security header; its reply gives the camera clock that the digest of
        // GetDeviceInformation is dated on.
        api.AddMessageDefinition("GetSystemDateAndTime", new OnvifMessage
        {
            RequestProcessing = RequestProcessingFlag.DeviceTime,
            SuccessMessageResponseId = "SystemDateAndTime",
            Requests = [DeviceService("SystemDateAndTime", string.Format(Envelope, "", "<GetSystemDateAndTime xmlns=\"http://www.onvif.org/ver10/device/wsdl\"/>"), false)]
        });
        // The only request here with the Security header and RequiresAuthentication set, so a
        // wrong ApiSecret makes the camera refuse it.
        api.AddMessageDefinition("GetDeviceInformation", new OnvifMessage
        {
            RequestProcessing = RequestProcessingFlag.InitialInfo,
            SuccessMessageResponseId = "DeviceInformation",
            Requests = [DeviceService("DeviceInformation", string.Format(Envelope, Security, "<GetDeviceInformation xmlns=\"http://www.onvif.org/ver10/device/wsdl\"/>"), true)]
        });
        return api;
    }

    private static OnvifRequestResponse DeviceService(string responseKey, string envelope, bool authenticated) => new()
    {
        SuccessResponseMessageKey = responseKey,
        UrlTemplate = "{scheme}://{address}/onvif/device_service",
        UrlParams = new() { ["scheme"] = "Scheme", ["address"] = "ApiIpAddress" },
        EnvelopeTemplate = envelope,
        EnvelopeParams = new() { ["user"] = "ApiKey", ["digest"] = "PasswordDigest", ["nonce"] = "NonceBase64", ["created"] = "Created" },
        ContentType = "application/soap+xml",
        RequiresAuthentication = authenticated
    };

    /// <summary>
    /// The Resource of an InitializeProtocol4 message: the compressed definition file and the registered cameras.
    /// </summary>
    public static JsonNode InitializeResource(params OnvifSettings[] cameras)
    {
        var json = JsonSerializer.SerializeToUtf8Bytes(Build(), JsonSerializerUtilities.DefaultOptions);
        using var compressed = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable, and the inner block disposes the DeflateStream
        // first so its final block is flushed before ToArray.
        using (var deflate = new DeflateStream(compressed, CompressionLevel.Optimal, true))
        {
            deflate.Write(json);
        }

        var message = new InitializeProtocolMessage();
        message.AddOrUpdateItem("File", new FileType("onvif-cameras.json", "application/json", compressed.ToArray()));
        message.AddOrUpdateItem("TenantId", "tenant-1");
        // Each camera is serialized on its own, one JSON string per registration.
        message.AddOrUpdateItem("RegisterAPISettings", cameras.Select(c => JsonSerializer.Serialize(c, JsonSerializerUtilities.DefaultOptions)).ToArray());
        return new JsonObject { ["InitializeProtocolMessageContentsJson"] = "OBJECT:" + message.Serialize() };
    }

    public static OnvifSettings Camera(CameraStandIn camera, string password = CameraStandIn.Password) =>
        new() { ApiIpAddress = camera.Address, ApiKey = CameraStandIn.Username, ApiSecret = password };
}
