/*
 * Calls the Slack Web API over one shared HttpClient whose Authorization header carries the
 * current bearer token. ConnectAsync stores the config and base URI that every later request
 * resolves its method name against, so it must run before any other call. Most API calls are
 * wrapped in Retry.DoUntilAsync with ShouldNotRetryApiCallAsync as the stop test, which passes
 * each reply to HandleSlackApiErrorAsync. With rotation enabled, expired or revoked tokens trigger
 * RefreshTokenAsync and another attempt; other Slack error codes become a
 * FailedServiceCallException with a mapped ErrorCode. Token exchange and refresh write the new
 * tokens back into the shared config and raise OnTokenRefreshed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.WebUtilities;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Slack.Message;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Slack
{
    public class SlackApiClient : ISlackApiClient
    {
        /// <summary>
        /// Only tokens starting with this prefix are exchanged for a rotating token pair in
        /// ConnectAsync.
        /// </summary>
        private const string LongLivedTokenPrefix = "xoxb";
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly HttpClient httpClient;
        /// <summary>
        /// Set by ConnectAsync and read by every request; ExchangeLongLivedTokenAsync and
        /// RefreshTokenAsync overwrite its token fields in place, so the caller's settings object
        /// changes too.
        /// </summary>
        private SlackConfig config;
        private Uri baseUri;

        /// <summary>
        /// Receives (access token, refresh token) after each successful exchange or refresh.
        /// </summary>
        public event Action<string, string> OnTokenRefreshed;

        public SlackApiClient()
        {
            httpClient = new HttpClient();
        }

        public void Dispose()
        {
            httpClient?.Dispose();
        }

        public async Task ConnectAsync(SlackConfig newConfig, bool isTestCall = false)
        {
            config = newConfig;
            baseUri = new Uri(newConfig.ServerAddress);
            // Removing first keeps exactly one Authorization value when ConnectAsync runs again
            // with new settings.
            httpClient.DefaultRequestHeaders.Remove("Authorization");
            httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + newConfig.AccessToken);

            // Exchange the token if it is a Bot Token (xoxb) and if Token Rotation is enabled
            if (!isTestCall &&
                newConfig.UseTokenRotation &&
                newConfig.AccessToken.StartsWith(LongLivedTokenPrefix))
            {
                // Runs only for non-test connections with rotation enabled and a bot token. On
                // success it replaces the header just set with the short-lived token.
                await ExchangeLongLivedTokenAsync().ConfigureAwait(false);
            }
        }

        public async Task PostMessageAsync(SlackMessage message)
        {
            try
            {
                var postUri = new Uri(baseUri, "chat.postMessage");
                // A non-success HTTP status throws inside the attempt. A 2xx reply is parsed and
                // handed to ShouldNotRetryApiCallAsync, which asks for another attempt only after
                // a token refresh; otherwise it stops, or throws on a Slack error code.
                await Retry.DoUntilAsync(
                    async () =>
                    {
                        var postResponse = await httpClient
                            .PostAsync(postUri, JsonContent.Create(message))
                            .ConfigureAwait(false);
                        if (!postResponse.IsSuccessStatusCode)
                        {
                            throw new FailedServiceCallException(
                                ErrorCode.SlackRequestFailed, $"Slack service call failed.");
                        }

                        var responseBody = await postResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // Only this call parses with JsonSerializerUtilities.DefaultOptions. The
                        // other calls use default serializer options and rely on the
                        // JsonPropertyName attributes for field names.
                        return JsonSerializer.Deserialize<SlackResponse>(responseBody, JsonSerializerUtilities.DefaultOptions);
                    },
                    TimeSpan.Zero,
                    ShouldNotRetryApiCallAsync
                ).ConfigureAwait(false);
            }
            catch (BaseException)
            {
                // Exceptions deriving from BaseException pass through with their ErrorCode intact.
                // Anything else is logged and replaced by a generic SlackRequestFailed.
                throw;
            }
            catch (Exception e)
            {
                Log.Error(e, "Post Slack message exception");
                throw new FailedServiceCallException(
                    ErrorCode.SlackRequestFailed, $"Slack service call failed.");
            }
        }

        public async Task UploadFilesAsync(string channelName, string message, Dictionary<string, Stream> attachmentStreams)
        {
            // The order is fixed: resolve the channel by name, join it if the bot is not a member,
            // upload each stream to get a file ID, then share all IDs in one completion call that
            // carries the message.
            var channel = await FindChannelAsync(channelName).ConfigureAwait(false);
            if (channel == null)
            {
                // A name missing from every page of conversations.list ends here with
                // SlackChannelInvalid, before anything is uploaded.
                throw new FailedServiceCallException(
                    ErrorCode.SlackChannelInvalid, $"Slack service call to upload file failed: channel invalid");
            }

            if (!channel.IsMember)
            {
                await JoinChannelAsync(channel.Id).ConfigureAwait(false);
            }

            var fileIds = new List<SlackUploadFileView>();
            // Streams are uploaded one at a time, and each key becomes both the upload filename
            // and the file title. An empty dictionary still reaches the completion call, with
            // files sent as [].
            foreach (var kvp in attachmentStreams)
            {
                var uploadResult = await UploadAttachmentAsync(kvp.Key, kvp.Value).ConfigureAwait(false);
                fileIds.Add(uploadResult);
            }

            // If any upload throws, the method stops before this point, so none of the files
            // uploaded so far are shared.
            await ShareUploadedAttachmentToChannelAsync(channel.Id, message, fileIds);
        }

        /// <summary>
        /// Uploads file to Slack's temporary file service & returns its file ID and title.
        /// </summary>
        private async Task<SlackUploadFileView> UploadAttachmentAsync(string attachmentName, Stream attachmentStream)
        {
            // Get temp file URL & file ID from Slack
            var getUrlBody = new FormUrlEncodedContent(
                new Dictionary<string, string>
                {
                    ["filename"] = attachmentName,
                    ["length"] = attachmentStream.Length.ToString(),
                });
            // Step one asks Slack for an upload URL and file ID, sending the name and
            // Stream.Length. The stream must therefore report its length; a non-seekable stream
            // throws NotSupportedException while the form is built.
            var getUploadUri = new Uri(baseUri, "files.getUploadURLExternal");
            var urlResponse = await Retry.DoUntilAsync(
                async () =>
                {
                    var apiResponse = await httpClient.PostAsync(getUploadUri, getUrlBody).ConfigureAwait(false);
                    if (!apiResponse.IsSuccessStatusCode)
                    {
                        throw new FailedServiceCallException(
                            ErrorCode.SlackRequestFailed, $"Slack service call failed.");
                    }

                    return await JsonSerializer.DeserializeAsync<SlackResponse>(
                        await apiResponse.Content.ReadAsStreamAsync().ConfigureAwait(false)).ConfigureAwait(false);
                },
                TimeSpan.Zero,
                ShouldNotRetryApiCallAsync
            );

            // file_id and upload_url come from the reply that ShouldNotRetryApiCallAsync accepted.
            // The ID is what files.completeUploadExternal needs later.
            var fileId = urlResponse.FileId;
            Log.Debug("Uploading file to slack: id {FileId}, size {AttachmentStreamLength} bytes...", fileId, attachmentStream.Length);

            // Upload the file using the given URL and file ID
            using var multipartFormKey = new MultipartFormDataContent();
            // The stream is sent from its current position, in a part named "filename" that uses
            // the attachment name as its file name. Disposing the multipart content at method exit
            // also disposes this StreamContent and the caller's stream inside it.
            multipartFormKey.Add(new StreamContent(attachmentStream), "filename", attachmentName);

            var fileUploadUri = new Uri(urlResponse.UploadUrl);
            // Posts to the absolute URL Slack returned rather than under baseUri, still with the
            // default Authorization header. It is attempted once, without the retry wrapper, and a
            // failure is reported as SlackUploadFileFailed with the HTTP status.
            var fileUploadResult = await httpClient.PostAsync(fileUploadUri, multipartFormKey).ConfigureAwait(false);
            if (!fileUploadResult.IsSuccessStatusCode)
            {
                throw new FailedServiceCallException(
                    ErrorCode.SlackUploadFileFailed, $"Failed to upload file to Slack with HTTP error {fileUploadResult.StatusCode}");
            }

            return new SlackUploadFileView
            {
                Id = fileId,
                Title = attachmentName
            };
        }

        /// <summary>
        /// Shares file attachment(s) inclusive of a given message to the given Slack channel.
        /// </summary>
        private async Task ShareUploadedAttachmentToChannelAsync(string channelId, string message, IEnumerable<SlackUploadFileView> fileIds)
        {
            // Two uploads serialize to something like
            // [{"id":"F1","title":"a.csv"},{"id":"F2","title":"b.png"}], sent as the form field
            // files.
            var jsonFileIds = JsonSerializer.Serialize(fileIds);
            var uploadFinalizeData = new FormUrlEncodedContent(
                new Dictionary<string, string>
                {
                    ["channel_id"] = channelId,
                    ["initial_comment"] = message,
                    ["files"] = jsonFileIds
                }
            );

            // The files and the message go to the channel in this single call. An attempt repeated
            // after a token refresh posts the same form again.
            var finalizeUploadUri = new Uri(baseUri, "files.completeUploadExternal");
            await Retry.DoUntilAsync(
                async () =>
                {
                    var apiResponse = await httpClient.PostAsync(finalizeUploadUri, uploadFinalizeData).ConfigureAwait(false);
                    if (!apiResponse.IsSuccessStatusCode)
                    {
                        throw new FailedServiceCallException(
                            ErrorCode.SlackRequestFailed, $"Slack service call failed.");
                    }

                    return await JsonSerializer.DeserializeAsync<SlackResponse>(
                        await apiResponse.Content.ReadAsStreamAsync().ConfigureAwait(false)).ConfigureAwait(false);
                },
                TimeSpan.Zero,
                ShouldNotRetryApiCallAsync
            );
        }

        /// <summary>
        /// Performs a token rotation through OAUTH, by using the OAUTH exchange process to exchange the provided Bot Token with a refresh token and short lived (12 hr) token.
        /// </summary>
        private async Task ExchangeLongLivedTokenAsync()
        {
            // Perform a token rotation through OAUTH, by using the OAUTH exchange process to exchange
            // the provided Bot Token with a refresh token and short lived (12 hr) token.
            try
            {
                // Authenticates with the bot token already in the Authorization header, plus the
                // app's client ID and secret in the form.
                var exchangeTokenData = new FormUrlEncodedContent(
                    new Dictionary<string, string>
                    {
                        ["client_id"] = config.ClientId,
                        ["client_secret"] = config.ClientSecret
                    }
                );

                var exchangeTokenUri = new Uri(baseUri, "oauth.v2.exchange");
                var tokenResult = await httpClient.PostAsync(exchangeTokenUri, exchangeTokenData).ConfigureAwait(false);
                if (!tokenResult.IsSuccessStatusCode)
                {
                    throw new FailedServiceCallException(
                        ErrorCode.SlackRequestFailed, $"Slack service call failed.");
                }

                var tokenBody = await tokenResult.Content.ReadAsStreamAsync().ConfigureAwait(false);
                var response = await JsonSerializer.DeserializeAsync<SlackResponse>(tokenBody).ConfigureAwait(false);

                // An error reply becomes an exception here, before any token field is read. The
                // catch below replaces it, and any other failure, with a generic
                // SlackRequestFailed, so the specific code from this step shows only in the log.
                await HandleSlackApiErrorAsync(response).ConfigureAwait(false);

                // Updating the shared config and the header together means every later request,
                // and the next refresh, uses the new pair.
                config.AccessToken = response.AccessToken;
                config.RefreshToken = response.RefreshToken;
                httpClient.DefaultRequestHeaders.Remove("Authorization");
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + config.AccessToken);

                OnTokenRefreshed?.Invoke(config.AccessToken, config.RefreshToken);
            }
            catch (Exception e)
            {
                Log.Error(e, "ExchangeLongLivedTokenAsync exception");
                throw new FailedServiceCallException(
                    ErrorCode.SlackRequestFailed, $"Slack service call failed.");
            }
        }

        private async Task RefreshTokenAsync()
        {
            try
            {
                // The header is removed first, so oauth.v2.access is called with only the form
                // credentials and the stored refresh token. The header is added back with the new
                // token only after a successful reply.
                httpClient.DefaultRequestHeaders.Remove("Authorization");
                var refreshTokenData = new FormUrlEncodedContent(
                    new Dictionary<string, string>
                    {
                        ["client_id"] = config.ClientId,
                        ["client_secret"] = config.ClientSecret,
                        ["grant_type"] = "refresh_token",
                        ["refresh_token"] = config.RefreshToken
                    }
                );

                var refreshTokenUri = new Uri(baseUri, "oauth.v2.access");
                var tokenResult = await httpClient.PostAsync(refreshTokenUri, refreshTokenData).ConfigureAwait(false);
                if (!tokenResult.IsSuccessStatusCode)
                {
                    throw new FailedServiceCallException(
                        ErrorCode.SlackRequestFailed, $"Slack service call failed.");
                }

                var tokenBody = await tokenResult.Content.ReadAsStreamAsync().ConfigureAwait(false);
                var response = await JsonSerializer.DeserializeAsync<SlackResponse>(tokenBody).ConfigureAwait(false);

                await HandleSlackApiErrorAsync(response).ConfigureAwait(false);

                // Both tokens from the reply replace the stored pair, so the next refresh uses the
                // refresh token returned here.
                config.AccessToken = response.AccessToken;
                config.RefreshToken = response.RefreshToken;
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + config.AccessToken);

                // Listeners are notified after the header is updated, so the next attempt already
                // carries the new token.
                OnTokenRefreshed?.Invoke(config.AccessToken, config.RefreshToken);
            }
            catch (Exception e)
            {
                Log.Error(e, "RefreshTokenAsync exception");
                throw new FailedServiceCallException(
                    ErrorCode.SlackRequestFailed, $"Slack service call failed.");
            }
        }

        private async Task<SlackChannel> FindChannelAsync(string channelName)
        {
            try
            {
                // The first request sends an empty cursor, which starts at the first page. Each
                // later request passes the next_cursor from the previous reply.
                var cursor = string.Empty;
                do
                {
                    var path = QueryHelpers.AddQueryString("conversations.list", "cursor", cursor);
                    var uri = new Uri(baseUri, path);
                    var response = await Retry.DoUntilAsync(
                        async () =>
                        {
                            var tokenResult = await httpClient.GetAsync(uri).ConfigureAwait(false);
                            if (tokenResult.IsSuccessStatusCode)
                            {
                                var tokenBody = await tokenResult.Content.ReadAsStreamAsync().ConfigureAwait(false);
                                return await JsonSerializer.DeserializeAsync<SlackResponse>(tokenBody).ConfigureAwait(false);
                            }

                            throw new FailedServiceCallException(
                                ErrorCode.SlackRequestFailed, $"Slack service call failed.");
                        },
                        TimeSpan.Zero,
                        ShouldNotRetryApiCallAsync
                    ).ConfigureAwait(false);

                    // Names are compared with ordinal, case-sensitive equality, and the first
                    // match on the earliest page wins. Example: page one lacks the name and
                    // returns next_cursor abc, so the loop requests cursor=abc. That page also
                    // lacks it and returns an empty cursor, so the loop ends and null is returned.
                    var channel = response.Channels.FirstOrDefault(channel => channel.Name == channelName);
                    if (channel != null)
                    {
                        return channel;
                    }

                    cursor = response.ResponseMetadata.NextCursor;
                } while (!string.IsNullOrWhiteSpace(cursor));

                // Null means no page held the name; UploadFilesAsync turns that into
                // SlackChannelInvalid.
                return null;
            }
            catch (Exception e)
            {
                // Any failure while listing, mapped Slack errors included, is logged and rethrown
                // as the generic SlackRequestFailed.
                Log.Error(e, "FindChannelAsync exception");
                throw new FailedServiceCallException(
                    ErrorCode.SlackRequestFailed, $"Slack service call failed.");
            }
        }

        private async Task JoinChannelAsync(string channelId)
        {
            try
            {
                var uri = new Uri(baseUri, "conversations.join");
                await Retry.DoUntilAsync(
                    async () =>
                    {
                        // Unlike the form-encoded calls, join sends a JSON body of the form
                        // {"channel": channelId}.
                        var tokenResult = await httpClient.PostAsJsonAsync(uri, new { channel = channelId }).ConfigureAwait(false);
                        if (!tokenResult.IsSuccessStatusCode)
                        {
                            throw new FailedServiceCallException(
                                ErrorCode.SlackRequestFailed, $"Slack service call failed.");
                        }

                        var tokenBody = await tokenResult.Content.ReadAsStreamAsync().ConfigureAwait(false);
                        return await JsonSerializer.DeserializeAsync<SlackResponse>(tokenBody).ConfigureAwait(false);
                    },
                    TimeSpan.Zero,
                    ShouldNotRetryApiCallAsync
                ).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "JoinChannelAsync exception");
                throw new FailedServiceCallException(
                    ErrorCode.SlackRequestFailed, $"Slack service call failed.");
            }
        }

        /// <summary>
        /// Returns true if we should stop retrying
        /// </summary>
        /// <returns>True if the call failed with an exception or the Slack response is fine, false if the call should be retried</returns>
        private async Task<bool> ShouldNotRetryApiCallAsync((SlackResponse, Exception) ctx) =>
            ctx.Item2 != null || !await HandleSlackApiErrorAsync(ctx.Item1).ConfigureAwait(false);

        /// <summary>
        /// Returns true if the call should be retried, throws FailedServiceCallException if this is an unrecoverable error.
        /// Based on https://api.slack.com/methods/chat.postMessage#errors
        /// </summary>
        /// <returns>
        /// True if the token was refreshed and the call should be retried, false if the Slack response is fine.
        /// </returns>
        private async Task<bool> HandleSlackApiErrorAsync(SlackResponse response)
        {
            // There are three outcomes. An ok reply returns false, so ShouldNotRetryApiCallAsync
            // stops. token_revoked or token_expired with rotation enabled refresh the token and
            // return true, which the stop test turns into another attempt. Every other error
            // throws, token errors without rotation included. For example,
            // restricted_action_read_only_channel throws SlackChannelReadonly with "Slack action
            // failed: Target channel is read-only. (restricted_action_read_only_channel)". An
            // unlisted code falls to SlackRequestFailed with "Error code" followed by the raw
            // value.
            if (!response.Ok)
            {
                if ((response.Error == "token_revoked" || response.Error == "token_expired") && config.UseTokenRotation)
                {
                    // This is the case where we recover from token revocation, we signal a retry.
                    await RefreshTokenAsync().ConfigureAwait(false);
                    // If RefreshTokenAsync fails, it throws SlackRequestFailed instead of reaching
                    // this return.
                    return true;
                }

                (ErrorCode Code, string Error) errorCode = response.Error switch
                {
                    "token_revoked" or "token_expired" => (ErrorCode.SlackInvalidAuth, "Token is expired or revoked"),
                    "account_inactive" => (ErrorCode.SlackBotNotInstalledInWorkspace, "Slack app is not installed in workspace"),
                    "invalid_auth" or "not_authed" => (ErrorCode.SlackInvalidAuth, "Cannot authenticate with Slack"),
                    "missing_scope" => (ErrorCode.SlackBotMissingOauthScopes, "Some required OAuth scopes are missing"),
                    "channel_not_found" => (ErrorCode.SlackChannelInvalid, "Target channel does not exist"),
                    "restricted_action_read_only_channel" => (ErrorCode.SlackChannelReadonly, "Target channel is read-only"),
                    "file_upload_size_restricted" => (ErrorCode.SlackUploadFileSizeTooLarge, "The size of provided file is too large, as the workspace has restricted uploads of large files"),
                    "file_uploads_disabled" => (ErrorCode.SlackUploadFileDisabled, "Workspace has disabled all file uploads"),
                    "storage_limit_reached" => (ErrorCode.SlackStorageLimitReached, "Workspace file storage limit has been reached"),
                    _ => (ErrorCode.SlackRequestFailed, $"Error code {response.Error}")
                };

                // Throw unrecoverable error, even though this is not necessarily a retry-able error, current UI cannot process error properly for asynchronous operations.
                throw new FailedServiceCallException(errorCode.Code, $"Slack action failed: {errorCode.Error}. ({response.Error})");
            }

            return false;
        }
    }

    /// <summary>
    /// Spec: https://api.slack.com/types/message
    /// </summary>
    public class SlackResponse
    {
        /// <summary>
        /// One response shape serves every endpoint here. Fields an endpoint does not return stay
        /// null or false, so Ok decides whether the others mean anything.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("ok")]
        public bool Ok { get; set; }

        /// <summary>
        /// Read only by FindChannelAsync, which pages on its next_cursor value.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("response_metadata")]
        public SlackResponseMetadata ResponseMetadata { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("channels")]
        public List<SlackChannel> Channels { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("access_token")]
        public string AccessToken { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("refresh_token")]
        public string RefreshToken { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("error")]
        public string Error { get; set; }

        /// <summary>
        /// upload_url and file_id are read only after files.getUploadURLExternal.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("upload_url")]
        public string UploadUrl { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("file_id")]
        public string FileId { get; set; }
    }

    public class SlackResponseMetadata
    {
        [System.Text.Json.Serialization.JsonPropertyName("next_cursor")]
        public string NextCursor { get; set; }
    }

    /// <summary>
    /// Spec: https://api.slack.com/types/channel
    /// </summary>
    public class SlackChannel
    {
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public string Id { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// UploadFilesAsync reads this to decide whether conversations.join must run before
        /// uploading.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("is_member")]
        public bool IsMember { get; set; }
    }
}
