using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.TelnoNex.TunnelService.Channels;

namespace Dratavo.TelnoNex.TunnelService
{
    /// <summary>
    /// Tunnel service host: listens at the address in appsettings.json beside the program, takes
    /// WebSocket requests for /{channel}/{host}/{port} and joins each to the channel it names
    /// ("chat" or "ssl") until either end closes.
    /// </summary>
    internal static class Program
    {
        public static async Task Main()
        {
            using var listener = Start(Path.Combine(AppContext.BaseDirectory, "appsettings.json"));
            Console.WriteLine($"Tunnel service listening on {listener.Prefixes.First()}");
            // Keeps the process alive while the accept loop runs on its own. The listener is
            // disposed only at exit.
            await Task.Delay(Timeout.Infinite);
        }

        public static HttpListener Start(string settingsFile)
        {
            using var settings = JsonDocument.Parse(File.ReadAllText(settingsFile));
            var listener = new HttpListener();
            // HttpListener prefixes must end with "/". A missing listenAddress or listenPort key
            // throws before the listener starts.
            listener.Prefixes.Add($"http://{settings.RootElement.GetProperty("listenAddress").GetString()}:{settings.RootElement.GetProperty("listenPort").GetInt32()}/");
            listener.Start();
            // Not awaited, so an exception that ends the accept loop goes unobserved.
            _ = AcceptAsync(listener);
            return listener;
        }

        private static async Task AcceptAsync(HttpListener listener)
        {
            while (listener.IsListening)
            {
                // Not awaited, so one long session never delays the next accept.
                _ = RunSessionAsync(await listener.GetContextAsync());
            }
        }

        private static async Task RunSessionAsync(HttpListenerContext context)
        {
            // A path that names no known channel, or a request that is no WebSocket, is refused.
            SessionChannel channel = Session.ParseRequestUrl(context.Request.Url.ToString())?.FirstOrDefault() switch
            {
                "chat" => new ChatChannel(context),
                "ssl" => new SslChannel(context),
                _ => null,
            };
            if (channel == null || !context.Request.IsWebSocketRequest)
            {
                Refuse(context, HttpStatusCode.BadRequest);
                return;
            }

            using (channel)
            {
                channel.SessionId = context.Request.RequestTraceIdentifier.ToString();
                try
                {
                    // Connects upstream before accepting the WebSocket, because once the upgrade
                    // is accepted an HTTP 502 can no longer be sent.
                    await channel.ConnectAsync();
                }
                catch (Exception e)
                {
                    Dratavo.Comm.Log.Error($"[WebSocket {channel.SessionId}]: {e.Message}");
                    Refuse(context, HttpStatusCode.BadGateway);
                    return;
                }

                using var socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
                // Replies go out as the frames the client sends: text for the chat page, binary otherwise.
                var type = WebSocketMessageType.Binary;

                async Task FromClient()
                {
                    var buffer = new byte[4096];
                    WebSocketReceiveResult received;
                    // Messages longer than 4096 bytes arrive in several receives, and each piece
                    // is forwarded as it comes.
                    while ((received = await socket.ReceiveAsync(buffer, CancellationToken.None)).MessageType != WebSocketMessageType.Close)
                    {
                        // ToClient reads type at each send, so replies follow the most recent
                        // client frame, or binary before the first frame.
                        type = received.MessageType;
                        await channel.WriteAsync(buffer, 0, received.Count);
                    }
                }

                async Task ToClient()
                {
                    var buffer = new byte[4096];
                    int count;
                    while ((count = await channel.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        // Each read is sent as a complete message, so upstream message boundaries
                        // are not kept.
                        await socket.SendAsync(new ArraySegment<byte>(buffer, 0, count), type, true, CancellationToken.None);
                    }
                }

                // When either direction stops, the other is left waiting. Disposing the socket and
                // channel below ends its pending call.
                await Task.WhenAny(FromClient(), ToClient());
                // Close output only while it is still open. In other states CloseOutputAsync
                // throws.
                if (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseReceived)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                }
            }
        }

        private static void Refuse(HttpListenerContext context, HttpStatusCode status)
        {
            context.Response.StatusCode = (int)status;
            // Sends the status with an empty body.
            context.Response.Close();
        }
    }
}
