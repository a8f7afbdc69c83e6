/*
 * Keeps a process-wide registry of browser WebSocket handlers keyed by user ID and pushes JSON
 * notifications through it. UpgradeToWebSocketsAsync acts as middleware: non-WebSocket requests go
 * to the next step, and others must carry a connecttoken cookie that IJwtService reads as a valid
 * user. The socket is then accepted, a WebSocketHandler is registered under that user, its receive
 * loop is awaited, and the handler is unregistered when the loop returns. SendMessageToUser and
 * SendMessageToAllUsers serialize a message once and send it to each registered handler in turn. A
 * timer started by the static constructor prunes handlers whose sockets are aborted.
 */
using Serilog;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.OAuthHelpers;
using Dratavo.Connect.ManagementServer.WebEntities;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.WebSockets;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Dratavo.Connect.ManagementServer
{
    public static class WebSocketManager
    {
        private static readonly ILogger Log = new Dratavo.Connect.Common.Logging.LazyLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Generated once when the class initializes and handed to every handler, so all sockets
        /// share one value for the life of the process.
        /// </summary>
        private static string apiSessionId = Guid.NewGuid().ToString();

        /// <summary>
        /// Holding the timer in a static field keeps it referenced, so it is not garbage-collected
        /// and keeps firing.
        /// </summary>
        private static Timer? _maintenanceTimer;

        // outer-dictionary of key (user id) to inner dictionary whose keys and values are the websocket handlers of that user
        private static ConcurrentDictionary<int, ConcurrentDictionary<WebSocketHandler, WebSocketHandler>> UserToWebsocketMapping { get; set; } = new ConcurrentDictionary<int, ConcurrentDictionary<WebSocketHandler, WebSocketHandler>>();

        /// <summary>
        /// Camel case turns a property such as MessageId into messageId in the JSON the browser
        /// receives.
        /// </summary>
        private static readonly JsonSerializerOptions WebMessageSerializeSetting = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        static WebSocketManager()
        {
            // A zero due time runs the first sweep as soon as the type is first used, then every
            // 60 seconds on a thread-pool thread, concurrently with requests.
            _maintenanceTimer = new Timer(MaintenanceJob, null, TimeSpan.Zero, TimeSpan.FromSeconds(60));
        }

        public static async Task SendMessageToUser(BrowserNotificationMessage message, int? userIdNullable)
        {
            // A null user ID only logs a warning; nothing is sent.
            if (userIdNullable == null)
            {
                Log.Warning("Sending ws message to user with null id: {BrowserNotificationMessage}", message);
                return;
            }

            var userId = userIdNullable.Value;
            Log.Debug("Sending ws message to users with id [{UserId}]: {BrowserNotificationMessage}", userId, message);
            var sentCount = 0;

            // Serialized once; the same byte array is passed to every handler.
            var byteMessage = JsonSerializer.SerializeToUtf8Bytes(message, WebMessageSerializeSetting);

            // A single user may have logged in multiple times and so have multiple websockets
            if (UserToWebsocketMapping.ContainsKey(userId))
            {
                // Sends are awaited one after another, so a slow socket delays the rest. sentCount
                // counts handlers tried, including sockets that SendMessageToBrowserAsync skips
                // because they are not open.
                foreach (var webSocketHandler in UserToWebsocketMapping[userId].Values)
                {
                    await webSocketHandler.SendMessageToBrowserAsync(byteMessage);
                    sentCount++;
                }
            }
            
            Log.Debug("Sent ws msg to {SentCount} clients. msg size: {ByteMessageLength}", sentCount, byteMessage.Length);
        }

        public static async Task SendMessageToAllUsers(BrowserNotificationMessage message)
        {
            Log.Debug("Sending ws message to all users: {BrowserNotificationMessage}", message);

            var usersSentCount = 0;
            var clientsSentCount = 0;

            var byteMessage = JsonSerializer.SerializeToUtf8Bytes(message, WebMessageSerializeSetting);

            // Send message to all users
            foreach (var userToWS in UserToWebsocketMapping)
            {
                usersSentCount++;
                // A single user may have logged in multiple times and so have multiple websockets
                foreach (var ws in userToWS.Value)
                {
                    await ws.Value.SendMessageToBrowserAsync(byteMessage);
                    clientsSentCount++;
                }
            }

            Log.Debug("Sent ws msg to {UsersSentCount} users with {ClientsSentCount} open clients. msg size: {ByteMessageLength}", usersSentCount, clientsSentCount, byteMessage.Length);
        }

        internal static async Task UpgradeToWebSocketsAsync(HttpContext context, Func<Task> next)
        {
            // Plain HTTP requests pass through untouched to the next middleware.
            if (!context.WebSockets.IsWebSocketRequest)
            {
                await next().ConfigureAwait(false);
                return;
            }

            // Without the cookie the request ends with 401 and next is not called.
            if (!context.Request.Cookies.TryGetValue("connecttoken", out string tokenString))
            {
                Log.Error("No connecttoken cookie found.");
                context.Response.StatusCode = (int)HttpStatusCode.Unauthorized;
                return;
            }

            // The JWT service is resolved from the request's service provider; if it is not
            // registered, the response is 500.
            var jwtService = context.RequestServices.GetService(typeof(IJwtService)) as IJwtService;
            if (jwtService == null)
            {
                Log.Error("JWT service is not available in the request services.");
                context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                return;
            }


            TokenUser? tokenUser = null;
            // A parse exception is logged and swallowed, leaving tokenUser null, so both a failed
            // parse and an invalid token end in the single 401 check below.
            try
            {
                tokenUser = await jwtService.ReadJwtAsync(tokenString!).ConfigureAwait(false);
                if (!tokenUser.IsValid)
                {
                    Log.Error("token is not valid {TokenUser}", tokenUser);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not parse token");
            }

            if (tokenUser == null || !tokenUser.IsValid)
            {
                Log.Warning("Upgrading to WebSockets failed - Did not detect authenticated user.");
                context.Response.StatusCode = (int)HttpStatusCode.Unauthorized;
                return;
            }

            var userId = tokenUser.UserId;

            SerilogHelper.IfDebug(
                Log,
                $"Accepting websocket connection from userId [{userId}]",
                "Accepting websocket connection");

            // The upgrade is accepted only after the user is authenticated.
            WebSocket webSocket = await context.WebSockets.AcceptWebSocketAsync().ConfigureAwait(false);
            
            var webSocketHandler = new WebSocketHandler(webSocket, userId, apiSessionId);
            ConcurrentDictionary<WebSocketHandler, WebSocketHandler> wsDict;
            int removedStale;
            // The same user may be logged in multiple times and have multiple browser windows
            if (!UserToWebsocketMapping.ContainsKey(userId))
            {
                wsDict = new();
                wsDict.TryAdd(webSocketHandler, webSocketHandler);
                if (!UserToWebsocketMapping.TryAdd(userId, wsDict))
                {
                    Log.Error("Error adding websocket handler to the dictionary for new user");
                    UserToWebsocketMapping[userId].TryAdd(webSocketHandler, webSocketHandler);
                }
            }
            else
            {
                // clean up any stale websockets
                (_, removedStale) = ClearAbortedForUser(userId);
                // For a known user, aborted handlers are pruned before the new one is added.
                // WebSocketHandler defines no Equals, so each instance is a distinct key that is
                // also stored as its own value.
                UserToWebsocketMapping[userId].TryAdd(webSocketHandler, webSocketHandler);
                Log.Information("Added websocket for existing user, we have {Count} connections for this user. (Removed {I} stale)", UserToWebsocketMapping[userId].Count, removedStale);
            }

            // This will break if there's an error or if the websocket is closed
            await webSocketHandler.HandleWebsocketConnectionAsync().ConfigureAwait(false);
            // Runs once the receive loop returns; the user's outer entry stays even when this
            // leaves it empty.
            UserToWebsocketMapping[userId].TryRemove(webSocketHandler, out _);
            Log.Debug("{UserId} closed websocket connection with status {WebSocketState}, and we are left with {Count} connections for the user", userId, webSocket.State, UserToWebsocketMapping[userId]?.Count);
        }

        /// <summary>
        /// Cleans up dictionary from aborted websocket handlers.
        /// </summary>
        private static void MaintenanceJob(object? state)
        {
            // Sums the per-user results: all counts handlers before removal, so all minus
            // removedSTale is the number left. For example, 5 handlers with 2 aborted logs 2
            // removed and 3 remaining. Nothing is logged when nothing was removed.
            var stopwatch = Stopwatch.StartNew();
            int removedSTale = 0;
            int all = 0;
            var userCount = UserToWebsocketMapping.Count;
            // Keys returns a snapshot, so users added during the sweep are handled on the next
            // run.
            foreach (var user in UserToWebsocketMapping.Keys)
            {
                (var all1, var removedSTale1) = ClearAbortedForUser(user);
                all += all1;
                removedSTale += removedSTale1;
            }

            if (removedSTale > 0)
            { 
                Log.Information("removed {WsRemoved} stale ws connections. Remaining {WsTotal} connections between {Users} users. took {SwElapsedMilliseconds} ms", removedSTale, all - removedSTale, userCount, stopwatch.ElapsedMilliseconds);
            }
        }

        /// <summary>
        /// Clears aborted websocket handlers for a specific user
        /// </summary>
        /// <param name="userId"></param>
        /// <returns>All and Removed Counts</returns>
        private static (int All, int Removed) ClearAbortedForUser(int userId)
        {
            // The indexer throws if userId has no entry; both callers pass only existing keys, and
            // outer keys are never removed. For example, three handlers with one aborted returns
            // (3, 1) and leaves two.
            var all = 0;
            var removedSTale = 0;
            var innerDict = UserToWebsocketMapping[userId];
            all += innerDict.Count;
            // A ConcurrentDictionary may be modified while it is being enumerated, so removing
            // inside the loop does not throw.
            foreach (var pair in innerDict)
            {
                var ws = pair.Key;
                if (ws.IsAborted)
                {
                    innerDict.TryRemove(ws, out _);
                    removedSTale++;
                }
            }
            return (all, removedSTale);
        }
    }
}
