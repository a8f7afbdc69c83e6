using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Dratavo.Connect.Protocols.Tests;

/// <summary>
/// An ONVIF camera's device service on 127.0.0.1 (HTTP, SOAP 1.2): GetSystemDateAndTime without credentials and
/// GetDeviceInformation behind a WS-Security UsernameToken digest, checked against the camera's own clock, which runs
/// an hour ahead of this machine's.
/// </summary>
internal sealed class CameraStandIn : IDisposable
{
    public const string Username = "admin";
    public const string Password = "camera-secret";
    private static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";
    private static readonly XNamespace Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
    private static readonly XNamespace Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
    private static readonly XNamespace Tds = "http://www.onvif.org/ver10/device/wsdl";
    private static readonly XNamespace Tt = "http://www.onvif.org/ver10/schema";
    /// <summary>
    /// The clock runs an hour ahead, so a client that stamps Created with its own time fails the
    /// one-minute check; it has to read the camera's time first.
    /// </summary>
    private static readonly TimeSpan ClockOffset = TimeSpan.FromHours(1);

    private readonly HttpListener listener = new();

    public CameraStandIn()
    {
        Port = OnvifAdapterHost.FreePort();
        listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        listener.Start();
        // Requests are served on a background task; the listener is already started, so requests
        // are accepted as soon as the constructor returns.
        _ = Task.Run(ServeAsync);
    }

    public int Port { get; }

    public string Address => $"127.0.0.1:{Port}";

    private async Task ServeAsync()
    {
        // Closing the listener ends the loop: the pending GetContextAsync throws, and because the
        // listener is no longer listening, the task returns.
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception) when (!listener.IsListening)
            {
                return;
            }

            // Requests are handled one at a time, in this loop.
            using var reader = new StreamReader(context.Request.InputStream);
            var envelope = XDocument.Parse(await reader.ReadToEndAsync()).Root!;
            // The operation is the name of the first element inside the SOAP Body.
            var operation = envelope.Element(Soap + "Body")!.Elements().First().Name.LocalName;
            // Camera time feeds both the reported clock and the digest's freshness check.
            var now = DateTime.UtcNow + ClockOffset;
            // Anything else, including GetDeviceInformation without a valid token, gets a SOAP
            // sender fault with status 400.
            var (status, body) = operation switch
            {
                "GetSystemDateAndTime" => (200, new XElement(Tds + "GetSystemDateAndTimeResponse",
                    new XElement(Tds + "SystemDateAndTime",
                        new XElement(Tt + "DateTimeType", "NTP"),
                        new XElement(Tt + "DaylightSavings", false),
                        new XElement(Tt + "UTCDateTime",
                            new XElement(Tt + "Time", new XElement(Tt + "Hour", now.Hour), new XElement(Tt + "Minute", now.Minute), new XElement(Tt + "Second", now.Second)),
                            new XElement(Tt + "Date", new XElement(Tt + "Year", now.Year), new XElement(Tt + "Month", now.Month), new XElement(Tt + "Day", now.Day)))))),
                "GetDeviceInformation" when IsAuthorized(envelope, now) => (200, new XElement(Tds + "GetDeviceInformationResponse",
                    new XElement(Tds + "Manufacturer", "Dratavo Optics"),
                    new XElement(Tds + "Model", "DomeCam 2"),
                    new XElement(Tds + "FirmwareVersion", "5.4.1"),
                    new XElement(Tds + "SerialNumber", "SN-0042"),
                    new XElement(Tds + "HardwareId", "HW-7"))),
                _ => (400, new XElement(Soap + "Fault",
                    new XElement(Soap + "Code", new XElement(Soap + "Value", "env:Sender")),
                    new XElement(Soap + "Reason", new XElement(Soap + "Text", "Sender not Authorized"))))
            };

            var response = new XDocument(new XElement(Soap + "Envelope", new XElement(Soap + "Body", body)));
            var bytes = Encoding.UTF8.GetBytes(response.ToString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/soap+xml; charset=utf-8";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    /// <summary>
    /// WS-Security UsernameToken profile: Password = Base64(SHA1(nonce + created + password)), created within a
    /// minute of the camera's clock.
    /// </summary>
    private static bool IsAuthorized(XElement envelope, DateTime cameraNow)
    {
        // A missing token, a wrong user, an unparsable Created or a Created more than a minute
        // from camera time all refuse.
        var token = envelope.Element(Soap + "Header")?.Element(Wsse + "Security")?.Element(Wsse + "UsernameToken");
        if (token is null || (string)token.Element(Wsse + "Username") != Username
            || !DateTime.TryParse((string)token.Element(Wsu + "Created"), null, System.Globalization.DateTimeStyles.AdjustToUniversal, out var created)
            || (cameraNow - created).Duration() > TimeSpan.FromMinutes(1))
        {
            return false;
        }

        var nonce = Convert.FromBase64String((string)token.Element(Wsse + "Nonce")!);
        // The digest uses Created exactly as sent, not the parsed value, because any reformatting
        // would change the hash.
        var digest = SHA1.HashData([.. nonce, .. Encoding.UTF8.GetBytes((string)token.Element(Wsu + "Created")!), .. Encoding.UTF8.GetBytes(Password)]);
        return Convert.ToBase64String(digest) == (string)token.Element(Wsse + "Password");
    }

    public void Dispose() => listener.Close();
}
