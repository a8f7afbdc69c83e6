/*
 * Drives each step of a user add, modify or delete against a device over one stored REST HTTP
 * connection, with every step reading and writing a shared PendingUserManagementInfo. The list
 * fetch finds the device-side user ID by name, and the routing step picks the next command from
 * the message id. The write steps put userId, password and level fields into the message resource
 * and send the matching API definition. The permission step then sends a viewer or operator
 * permission request for the resolved ID. Every step turns failures, including thrown exceptions,
 * into an Error command plus a first-wins error message.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using static Dratavo.Connect.Protocols.Stacks.Base.RestCustomStateMachines;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Stacks.Rest.UserManagement
{
    /// <summary>
    /// REST path for the unified UserManagement command node.
    /// Steps of the user management state machine:
    ///   State 1 -- FetchCurrentList : read the device user list and resolve the userId
    ///   State 2 -- SelectWriteOperation : route by message id
    ///   State 3 -- WriteOperation : AddUser / ModifyUser / DeleteUser
    ///   State 4 -- SetPermissions : SetViewerUserPermissions / SetOperatorUserPermissions
    /// </summary>
    public class UserManagementActions : IUserManagementActions
    {
        /// <summary>
        /// Level used whenever the request gives no UserLevel, both for the user write and for
        /// choosing the permission API.
        /// </summary>
        private const string DefaultUserLevel = "Viewer";
        /// <summary>
        /// Compared case-insensitively when choosing the permission API; any other level, including
        /// unknown text such as "Admin", falls through to the viewer API.
        /// </summary>
        private const string OperatorUserLevel = "Operator";
        /// <summary>
        /// Placeholder userId sent on add, since the device-side ID is only known from the add
        /// response.
        /// </summary>
        private const string DefaultUserId = "0";

        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType)!;

        /// <summary>HTTP connection for SendTo operations.</summary>
        private RestHttpConnection? HttpConnection { get; set; }

        /// <summary>
        /// Only an HTTP-typed connection is kept, and a later call replaces it; other types are
        /// ignored, so with no HTTP connection every request step fails.
        /// </summary>
        public void AddConnection(IConnection connection, ConnectionType type = ConnectionType.None)
        {
            if (type is ConnectionType.Http)
            {
                // The cast throws InvalidCastException if the HTTP connection is not a
                // RestHttpConnection.
                HttpConnection = (RestHttpConnection)connection;
            }
        }

        // -------------------------------------------------------------------------
        // State 1 -- FetchCurrentList
        // -------------------------------------------------------------------------

        /// <summary>
        /// Fetches the device user list and resolves info.ResolvedUserId.
        /// Returns AddUser if the target user is absent, ModifyUser if present,
        /// or UserManagementError on failure.
        /// </summary>
        public async Task<UserManagementCommand> FetchCurrentListAsync(PendingUserManagementInfo info)
        {
            try
            {
                Log.Debug($"State 1: Fetching user list. device={info.DeviceId}");
                // A missing definition ends the step before any request is sent.
                ReqRespDefinition? getListDef = info.ApiDefinitions.GetMessageDefinition("GetUserPermissions");
                if (getListDef is null)
                {
                    TrySetError(info, "GetUserPermissions definition not found in PA definitions");
                    return UserManagementCommand.Error;
                }

                // Only the settings feed the list request; the pending message is not involved.
                List<BaseParserObject> listParserObjects = [info.Settings];
                // If no HTTP connection was added, the null-forgiving access throws here and the
                // catch below reports it as an Error.
                RestMessageHandler.TResult? result = await HttpConnection!.ExecuteRequestAsync(
                    info.ApiDefinitions, info.Settings, getListDef, listParserObjects).ConfigureAwait(false);
                // A null result, an error flag or a blank body all count as failure, so FindUserId
                // is never handed empty text.
                if (result is null || result.IsError || string.IsNullOrWhiteSpace(result.Result))
                {
                    TrySetError(info, $"Failed to retrieve user list: {result?.Result}");
                    return UserManagementCommand.Error;
                }

                // A body that is not XML makes XDocument.Parse throw, which lands in the catch
                // below rather than returning "not found".
                string? userId = FindUserId(result.Result, info.Request.UserName);
                if (!string.IsNullOrWhiteSpace(userId))
                {
                    Log.Debug($"State 1: Found user '{info.Request.UserName}' with device-side ID {userId}. device={info.DeviceId}");
                    // Stored so that the modify, delete and permission steps address the same
                    // device user.
                    info.ResolvedUserId = userId;
                    return UserManagementCommand.UserExists;
                }

                // User not found -- for Delete that is an error
                if (info.MessageId == "DeleteUser")
                {
                    TrySetError(info, $"User '{info.Request.UserName}' not found on device");
                    return UserManagementCommand.Error;
                }

                Log.Debug($"State 1: User '{info.Request.UserName}' not found, will add. device={info.DeviceId}");
                return UserManagementCommand.UserNotExists;
            }
            catch (Exception ex)
            {
                Log.Error($"State 1: Unexpected exception fetching user list. device={info.DeviceId}", ex);
                TrySetError(info, $"Failed to fetch user list: {ex.Message}");
                return UserManagementCommand.Error;
            }
        }

        // -------------------------------------------------------------------------
        // State 2 -- SelectWriteOperation
        // -------------------------------------------------------------------------

        /// <summary>Routes add/modify to the user list lookup and delete to the success command; anything else is an error.</summary>
        public UserManagementCommand SelectWriteOperation(PendingUserManagementInfo info)
        {
            Log.Debug($"State 2: Routing write operation '{info.MessageId}'. device={info.DeviceId}, userId={info.ResolvedUserId}");
            // String switch arms match exactly and case-sensitively, so "deleteuser" routes to
            // Error.
            return info.MessageId switch
            {
                "AddOrModifyUser" => UserManagementCommand.AddorModifyUser,
                "DeleteUser" => UserManagementCommand.Success,
                _ => UserManagementCommand.Error
            };
        }

        // -------------------------------------------------------------------------
        // State 3a -- UpdateUser
        // -------------------------------------------------------------------------

        public async Task<UserManagementCommand> UpdateUserAsync(PendingUserManagementInfo info)
        {
            try
            {
                UserRequest request = info.Request;
                // The confirmation is only checked when supplied; a blank confirmation skips it,
                // and the ordinal compare makes "Abc" and "abc" a mismatch.
                if (!string.IsNullOrWhiteSpace(request.ConfirmNewPassword) && !string.Equals(request.NewPassword, request.ConfirmNewPassword, StringComparison.Ordinal))
                {
                    TrySetError(info, $"New Password and Confirm New Password do not match");
                    return UserManagementCommand.Error;
                }

                Log.Debug($"State 3a: Modifying user '{request.UserName}' (ID={info.ResolvedUserId}). device={info.DeviceId}");
                // The incoming resource object is reused and mutated, keeping its other fields;
                // AsObject throws if the resource is not a JSON object, which the catch reports.
                JsonObject userNode = info.OriginalMessage.Resource?.AsObject() ?? new JsonObject();
                // Comes from the list lookup; if that left it unset, the node is sent with
                // whatever value it holds.
                userNode["userId"] = info.ResolvedUserId;
                // XElement escapes markup characters in the password, so "a<b" becomes
                // "<password>a&lt;b</password>". With no new password the value is an empty
                // string, and the device request carries no password element.
                userNode["passwordElement"] = string.IsNullOrWhiteSpace(request.NewPassword) ? string.Empty : new XElement("password", request.NewPassword).ToString(SaveOptions.DisableFormatting);
                // The level is written as given, with no case change, unlike the lowered copy used
                // for permissions.
                userNode["userLevel"] = info.Request.UserLevel ?? DefaultUserLevel;
                // Written back because the message, not the local node, is what the parser objects
                // list carries into the request.
                info.OriginalMessage.Resource = userNode;

                ReqRespDefinition? modifyDef = info.ApiDefinitions.GetMessageDefinition("ModifyUser");
                // The message comes before the settings in the parser object list, as in the other
                // write steps.
                List<BaseParserObject> modifyParserObjects = [info.OriginalMessage, info.Settings];
                RestMessageHandler.TResult? result = await HttpConnection!.ExecuteRequestAsync(
                    info.ApiDefinitions, info.Settings, modifyDef, modifyParserObjects).ConfigureAwait(false);
                // Success is decided only by parsing the response text against the definition; a
                // null result passes null text to the parser, and the out value is discarded.
                Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser.ResponseState parsed = RestDataParser.Parse(result?.Result, modifyDef, modifyParserObjects, out _);
                if (parsed.IsError)
                {
                    // The parser's own message is preferred; the fixed text is used only when it
                    // gives none.
                    TrySetError(info, parsed.ErrorMsg ?? $"Failed to modify user");
                    return UserManagementCommand.Error;
                }

                return UserManagementCommand.Success;
            }
            catch (Exception ex)
            {
                Log.Error($"State 3a: Unexpected exception updating user. device={info.DeviceId}", ex);
                TrySetError(info, $"Failed to update user: {ex.Message}");
                return UserManagementCommand.Error;
            }
        }

        // -------------------------------------------------------------------------
        // State 3b -- AddUser
        // -------------------------------------------------------------------------

        public async Task<UserManagementCommand> AddUserAsync(PendingUserManagementInfo info)
        {
            try
            {
                UserRequest request = info.Request;

                // For Add, new password is required
                if (string.IsNullOrWhiteSpace(request.NewPassword))
                {
                    TrySetError(info, $"Password is required when adding a new user");
                    return UserManagementCommand.Error;
                }

                if (!string.IsNullOrWhiteSpace(request.ConfirmNewPassword) && !string.Equals(request.NewPassword, request.ConfirmNewPassword, StringComparison.Ordinal))
                {
                    TrySetError(info, $"New Password and Confirm New Password do not match");
                    return UserManagementCommand.Error;
                }

                Log.Debug($"State 3b: Adding new user '{request.UserName}'. device={info.DeviceId}");
                JsonObject userNode = info.OriginalMessage.Resource?.AsObject() ?? new JsonObject();
                // The device is sent the placeholder ID rather than any ID left from the lookup.
                userNode["userId"] = DefaultUserId;
                // Same escaping and empty-string rule as in the modify step.
                userNode["passwordElement"] = string.IsNullOrWhiteSpace(request.NewPassword) ? string.Empty : new XElement("password", request.NewPassword).ToString(SaveOptions.DisableFormatting);
                userNode["userLevel"] = info.Request.UserLevel ?? DefaultUserLevel;
                info.OriginalMessage.Resource = userNode;

                ReqRespDefinition? addDef = info.ApiDefinitions.GetMessageDefinition("AddUser");
                List<BaseParserObject> addParserObjects = [info.OriginalMessage, info.Settings];
                RestMessageHandler.TResult? result = await HttpConnection!.ExecuteRequestAsync(
                    info.ApiDefinitions, info.Settings, addDef, addParserObjects).ConfigureAwait(false);
                Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser.ResponseState parsed = RestDataParser.Parse(result?.Result, addDef, addParserObjects, out _);
                if (parsed.IsError)
                {
                    TrySetError(info, parsed.ErrorMsg ?? "Failed to add user");
                    return UserManagementCommand.Error;
                }

                // The device returns the new user ID in the response; parse it if available
                info.ResolvedUserId = ParseIdFromResponse(result?.Result);

                return UserManagementCommand.Success;
            }
            catch (Exception ex)
            {
                Log.Error($"State 3b: Unexpected exception adding user. device={info.DeviceId}", ex);
                TrySetError(info, $"Failed to add user: {ex.Message}");
                return UserManagementCommand.Error;
            }
        }

        // -------------------------------------------------------------------------
        // State 3c -- DeleteUser
        // -------------------------------------------------------------------------

        public async Task<UserManagementCommand> DeleteUserAsync(PendingUserManagementInfo info)
        {
            try
            {
                Log.Debug($"State 3c: Deleting user '{info.Request.UserName}' (ID={info.ResolvedUserId}). device={info.DeviceId}");
                JsonObject deleteNode = info.OriginalMessage.Resource?.AsObject() ?? new JsonObject();
                // The ID resolved by the lookup; a delete of an absent user never gets here
                // because the lookup returns Error.
                deleteNode["userId"] = info.ResolvedUserId;
                info.OriginalMessage.Resource = deleteNode;

                ReqRespDefinition? deleteDef = info.ApiDefinitions.GetMessageDefinition("DeleteUser");
                List<BaseParserObject> deleteParserObjects = [info.OriginalMessage, info.Settings];
                // The delete request carries the same message and settings pair as the add and
                // modify requests.
                RestMessageHandler.TResult? result = await HttpConnection!.ExecuteRequestAsync(
                    info.ApiDefinitions, info.Settings, deleteDef, deleteParserObjects).ConfigureAwait(false);
                Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser.ResponseState parsed = RestDataParser.Parse(result?.Result, deleteDef, deleteParserObjects, out _);
                if (parsed.IsError)
                {
                    TrySetError(info, parsed.ErrorMsg ?? "Failed to delete user");
                    return UserManagementCommand.Error;
                }

                return UserManagementCommand.Success;
            }
            catch (Exception ex)
            {
                Log.Error($"State 3c: Unexpected exception deleting user. device={info.DeviceId}", ex);
                TrySetError(info, $"Failed to delete user: {ex.Message}");
                return UserManagementCommand.Error;
            }
        }

        // -------------------------------------------------------------------------
        // State 4 -- SetUserPermissions
        // -------------------------------------------------------------------------

        public async Task<UserManagementCommand> SetUserPermissionsAsync(PendingUserManagementInfo info)
        {
            try
            {
                // The lowered copy is used only for logging and the case-insensitive API choice.
                string userLevel = (info.Request.UserLevel ?? DefaultUserLevel).ToLower();
                // Guards the add path, where the add response may have yielded no ID, as well as a
                // lookup that set none.
                if (string.IsNullOrWhiteSpace(info.ResolvedUserId))
                {
                    TrySetError(info, $"Cannot set permissions: user ID was not resolved for '{info.Request.UserName}'");
                    return UserManagementCommand.Error;
                }

                // For example "OPERATOR" selects SetOperatorUserPermissions, while a null level
                // becomes "viewer" and selects SetViewerUserPermissions.
                string apiName = string.Equals(userLevel, OperatorUserLevel, StringComparison.OrdinalIgnoreCase) ? "SetOperatorUserPermissions" : "SetViewerUserPermissions";
                Log.Debug($"State 4: Setting {userLevel} permissions for user '{info.Request.UserName}' (ID={info.ResolvedUserId}). device={info.DeviceId}");

                // A fresh node replaces the resource entirely, so the password and level fields
                // written earlier are not part of this request.
                JsonObject writeNode = new() { ["userId"] = info.ResolvedUserId };
                info.OriginalMessage.Resource = writeNode;
                // Removes entries under these two keys before the permission request is built; a
                // null dictionary or an absent key is a no-op.
                info.OriginalMessage.AdditionalBatchItems?.TryRemove("ExistingPayloadText", out _);
                info.OriginalMessage.AdditionalBatchItems?.TryRemove("ExistingHeadersKey", out _);

                // Looked up after the message is rewritten, so a missing definition still leaves
                // the resource replaced.
                ReqRespDefinition? permDef = info.ApiDefinitions.GetMessageDefinition(apiName);
                if (permDef is null)
                {
                    TrySetError(info, $"{apiName} definition not found in PA definitions");
                    return UserManagementCommand.Error;
                }

                List<BaseParserObject> permParserObjects = [info.OriginalMessage, info.Settings];
                RestMessageHandler.TResult? result = await HttpConnection!.ExecuteRequestAsync(
                    info.ApiDefinitions, info.Settings, permDef, permParserObjects).ConfigureAwait(false);
                // As in the write steps, the parsed response state, not the raw result flag,
                // decides success.
                Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser.ResponseState state = RestDataParser.Parse(result?.Result, permDef, permParserObjects, out _);

                if (state.IsError)
                {
                    TrySetError(info, state.ErrorMsg ?? "Failed to set user permissions");
                    return UserManagementCommand.Error;
                }

                return UserManagementCommand.Success;
            }
            catch (Exception ex)
            {
                Log.Error($"State 4: Unexpected exception setting user permissions. device={info.DeviceId}", ex);
                TrySetError(info, $"Failed to set user permissions: {ex.Message}");
                return UserManagementCommand.Error;
            }
        }

        // -------------------------------------------------------------------------
        // Helpers
        // -------------------------------------------------------------------------

        /// <summary>Sets ErrorMessage only the first time — avoids overwriting a more specific error.</summary>
        private static void TrySetError(PendingUserManagementInfo info, string message)
        {
            // A blank or whitespace message counts as unset, so the first non-blank message stays;
            // a specific parser error is not replaced by a later generic catch message.
            if (string.IsNullOrWhiteSpace(info.ErrorMessage))
            {
                info.ErrorMessage = message;
            }
        }

        private static string? FindUserId(string response, string userName)
        {
            // Throws on malformed XML; callers rely on their own catch blocks to report it.
            XDocument inputDoc = XDocument.Parse(response);
            // The extension is applied before lookup, and the queries below use unqualified
            // element names.
            inputDoc.RemoveAllNamespaces();
            // Searches User elements at any depth, matches userName case-insensitively, and takes
            // the first non-blank id; with two "bob" entries whose ids are "" and "12", the result
            // is "12".
            string? userId = inputDoc
                .Descendants("User")
                .Where(u => string.Equals(u.Element("userName")?.Value, userName, StringComparison.OrdinalIgnoreCase))
                .Select(u => u.Element("id")?.Value)
                .FirstOrDefault(id => !string.IsNullOrWhiteSpace(id));

            // Null when no matching user has a non-blank id.
            return userId;
        }

        private static string? ParseIdFromResponse(string? response)
        {
            try
            {
                // A null response makes Parse throw, which the catch turns into null, as it does
                // for any malformed body.
                XDocument doc = XDocument.Parse(response!);
                doc.RemoveAllNamespaces();
                // Takes the first id element anywhere in document order, whatever its parent; an
                // empty id element yields an empty string, not null.
                return doc.Descendants("id").FirstOrDefault()?.Value;
            }
            catch
            {
                // Every parse failure yields null, and the permission step then reports the
                // unresolved ID.
                return null;
            }
        }
    }
}
