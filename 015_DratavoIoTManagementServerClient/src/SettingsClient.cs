/*
 * Wraps six settings endpoints of a management server's HTTP API: three GETs that read a
 * configuration and three PUTs that write one. Each method gets a request from
 * CreateHttpRequestMessageAsync, sets the verb, and builds the URL by appending a fixed path to
 * _baseUrl. It sends the request through the shared _httpClient and copies the response and
 * content headers into one dictionary. The integer status code then picks a branch: 200 returns
 * the deserialized body (GETs) or simply completes (PUTs), documented error codes are read as
 * ErrorView and thrown inside SwaggerException<ErrorView>, and any other code throws
 * SwaggerException with the raw body text. Each response is disposed in a finally block while the
 * client is left open, so one instance can serve repeated calls.
 */
namespace Dratavo.IoT.ManagementServer.Client
{
    using System = global::System;

    public partial class SettingsClient : ClientBase
    {
        /// <summary>
        /// Reads the connection ping interval from GET api/settings/conn-ping-interval and returns
        /// it as an untyped object, because the body is deserialized as object rather than a view
        /// type. Only 200 and 500 get their own branches, so a 404 from this endpoint ends in the
        /// generic unexpected-status exception.
        /// </summary>
        public virtual async System.Threading.Tasks.Task<object> GetConnectionPingIntervalConfigAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            // Borrows the instance's shared HttpClient; disposeClient__ is set false and never
            // changed, so the outer finally block leaves the client open for the next call.
            System.Net.Http.HttpClient client__ = _httpClient;
            var disposeClient__ = false;
            try
            {
                // The request comes from CreateHttpRequestMessageAsync and is filled in here; the
                // using block disposes it, along with any content it carries, once the response
                // has been handled or an exception has left the block.
                using (var request__ = await CreateHttpRequestMessageAsync(cancellationToken).ConfigureAwait(false))
                {
                    request__.Method = new System.Net.Http.HttpMethod("GET");
                    // Asks for JSON because both the 200 and the 500 branch deserialize the body.
                    request__.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                    var urlBuilder_ = new System.Text.StringBuilder();
                    if (!string.IsNullOrEmpty(_baseUrl)) urlBuilder_.Append(_baseUrl);
                    urlBuilder_.Append("api/settings/conn-ping-interval");

                    // RelativeOrAbsolute accepts both forms; when _baseUrl is empty the URI stays
                    // relative, and HttpClient then resolves it against its BaseAddress or throws
                    // InvalidOperationException if none is set.
                    request__.RequestUri = new System.Uri(urlBuilder_.ToString(), System.UriKind.RelativeOrAbsolute);

                    // ResponseHeadersRead makes SendAsync return as soon as the headers arrive,
                    // leaving the body on the connection until it is read, which is why the
                    // response has to be disposed in the finally block below.
                    var response__ = await client__.SendAsync(request__, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    // Stays true on every path, so the response is released whether the method
                    // returns or throws.
                    var disposeResponse__ = true;
                    try
                    {
                        // Merges response headers and content headers into one map that is handed
                        // to every exception; content headers are copied second, so on a shared
                        // key their values overwrite the response header's values.
                        var headers__ = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>();
                        foreach (var item_ in response__.Headers)
                            headers__[item_.Key] = item_.Value;
                        // Content can be null, so content headers are copied only when it exists.
                        if (response__.Content != null && response__.Content.Headers != null)
                        {
                            foreach (var item_ in response__.Content.Headers)
                                headers__[item_.Key] = item_.Value;
                        }

                        // Casting to int lets the codes be compared as plain numbers, including
                        // codes that have no named HttpStatusCode member.
                        var status_ = (int)response__.StatusCode;
                        if (status_ == 200)
                        {
                            // The result of ReadObjectResponseAsync carries both the deserialized
                            // object and the body text that the exceptions below pass on.
                            var objectResponse_ = await ReadObjectResponseAsync<object>(response__, headers__, cancellationToken).ConfigureAwait(false);
                            // A 200 reply that yields no object is treated as a failure instead of
                            // returning null, so a caller never receives null from this method.
                            if (objectResponse_.Object == null)
                            {
                                throw new SwaggerException("Response was null which was not expected.", status_, objectResponse_.Text, headers__, null);
                            }
                            return objectResponse_.Object ;
                        }
                        else
                        if (status_ == 500)
                        {
                            // A 500 body is read as ErrorView so the caller can inspect the
                            // server's error through SwaggerException<ErrorView>.
                            var objectResponse_ = await ReadObjectResponseAsync<Dratavo.IoT.ManagementServer.WebEntities.ErrorView>(response__, headers__, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                // If the error body yields no ErrorView, a plain SwaggerException
                                // is thrown instead, still carrying status 500, the body text and
                                // the headers.
                                throw new SwaggerException("Response was null which was not expected.", status_, objectResponse_.Text, headers__, null);
                            }
                            throw new SwaggerException<Dratavo.IoT.ManagementServer.WebEntities.ErrorView>("Internal system errors.", status_, objectResponse_.Text, headers__, objectResponse_.Object, null);
                        }
                        else
                        {
                            // Every other status, for example 404 or 204, lands here: the body is
                            // read as a string (null when there is no content) and the code goes
                            // into the message, so a 404 gives "The HTTP status code of the
                            // response was not expected (404).".
                            var responseText_ = ( response__.Content == null ) ? null : await response__.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new SwaggerException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseText_, headers__, null);
                        }
                    }
                    finally
                    {
                        // Releases the response and its connection whether a value was returned or
                        // an exception was thrown.
                        if (disposeResponse__)
                            response__.Dispose();
                    }
                }
            }
            finally
            {
                // Skipped because disposeClient__ is false, so the shared client survives the
                // call.
                if (disposeClient__)
                    client__.Dispose();
            }
        }

        /// <exception cref="SwaggerException">A server side error occurred.</exception>
        public virtual async System.Threading.Tasks.Task SetDefaultUserRoleAsync(Dratavo.IoT.ManagementServer.WebEntities.Settings.DefaultRoleConfigView defaultRoleConfig = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // Sends the default user role config with PUT to api/settings/default-user-role and
            // completes without a value on success; it uses the same shared-client and disposal
            // pattern as the getters.
            System.Net.Http.HttpClient client__ = _httpClient;
            var disposeClient__ = false;
            try
            {
                using (var request__ = await CreateHttpRequestMessageAsync(cancellationToken).ConfigureAwait(false))
                {
                    // Serializes the argument with Newtonsoft.Json using the instance's
                    // JsonSerializerSettings; since the parameter defaults to null, a call without
                    // a config sends the JSON literal null as the body.
                    var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(defaultRoleConfig, JsonSerializerSettings));
                    // StringContent starts as text/plain with a UTF-8 charset; this replaces the
                    // whole Content-Type with application/json and drops the charset parameter,
                    // while the bytes stay UTF-8.
                    content_.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
                    request__.Content = content_;
                    // No Accept header is set here; the 200 branch reads no body, and only the
                    // error replies are parsed.
                    request__.Method = new System.Net.Http.HttpMethod("PUT");

                    var urlBuilder_ = new System.Text.StringBuilder();
                    if (!string.IsNullOrEmpty(_baseUrl)) urlBuilder_.Append(_baseUrl);
                    // Same path that GetDefaultUserRoleAsync reads; only the verb tells the write
                    // from the read.
                    urlBuilder_.Append("api/settings/default-user-role");

                    request__.RequestUri = new System.Uri(urlBuilder_.ToString(), System.UriKind.RelativeOrAbsolute);

                    // With ResponseHeadersRead the unread body of a 200 reply is never buffered
                    // and is simply discarded when the response is disposed.
                    var response__ = await client__.SendAsync(request__, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    var disposeResponse__ = true;
                    try
                    {
                        var headers__ = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>();
                        foreach (var item_ in response__.Headers)
                            headers__[item_.Key] = item_.Value;
                        if (response__.Content != null && response__.Content.Headers != null)
                        {
                            foreach (var item_ in response__.Content.Headers)
                                headers__[item_.Key] = item_.Value;
                        }

                        var status_ = (int)response__.StatusCode;
                        // Only 200 counts as success; a 204 No Content reply would fall to the
                        // final branch and throw with "(204)" in the message.
                        if (status_ == 200)
                        {
                            return;
                        }
                        else
                        if (status_ == 400)
                        {
                            // A 400 reply is read as ErrorView and rethrown as
                            // SwaggerException<ErrorView> with "Invalid input parameters", giving
                            // the caller the server's description of the rejected input.
                            var objectResponse_ = await ReadObjectResponseAsync<Dratavo.IoT.ManagementServer.WebEntities.ErrorView>(response__, headers__, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new SwaggerException("Response was null which was not expected.", status_, objectResponse_.Text, headers__, null);
                            }
                            throw new SwaggerException<Dratavo.IoT.ManagementServer.WebEntities.ErrorView>("Invalid input parameters", status_, objectResponse_.Text, headers__, objectResponse_.Object, null);
                        }
                        else
                        if (status_ == 500)
                        {
                            // 500 is handled exactly as in the getters, with "Internal system
                            // errors." as the message.
                            var objectResponse_ = await ReadObjectResponseAsync<Dratavo.IoT.ManagementServer.WebEntities.ErrorView>(response__, headers__, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new SwaggerException("Response was null which was not expected.", status_, objectResponse_.Text, headers__, null);
                            }
                            throw new SwaggerException<Dratavo.IoT.ManagementServer.WebEntities.ErrorView>("Internal system errors.", status_, objectResponse_.Text, headers__, objectResponse_.Object, null);
                        }
                        else
                        {
                            // Unlisted codes, 404 included, end here with the raw body text
                            // attached to the exception.
                            var responseText_ = ( response__.Content == null ) ? null : await response__.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new SwaggerException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseText_, headers__, null);
                        }
                    }
                    finally
                    {
                        // Disposal runs even when one of the branches above throws.
                        if (disposeResponse__)
                            response__.Dispose();
                    }
                }
            }
            finally
            {
                if (disposeClient__)
                    client__.Dispose();
            }
        }

        /// <exception cref="SwaggerException">A server side error occurred.</exception>
        public virtual async System.Threading.Tasks.Task<Dratavo.IoT.ManagementServer.WebEntities.Settings.DefaultRoleConfigView> GetDefaultUserRoleAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            // Reads the default user role config from GET api/settings/default-user-role and
            // returns it typed as DefaultRoleConfigView.
            System.Net.Http.HttpClient client__ = _httpClient;
            var disposeClient__ = false;
            try
            {
                using (var request__ = await CreateHttpRequestMessageAsync(cancellationToken).ConfigureAwait(false))
                {
                    request__.Method = new System.Net.Http.HttpMethod("GET");
                    // The JSON Accept header matches the three JSON-reading branches below: 200,
                    // 404 and 500.
                    request__.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                    var urlBuilder_ = new System.Text.StringBuilder();
                    if (!string.IsNullOrEmpty(_baseUrl)) urlBuilder_.Append(_baseUrl);
                    // The same path that SetDefaultUserRoleAsync writes with PUT.
                    urlBuilder_.Append("api/settings/default-user-role");

                    request__.RequestUri = new System.Uri(urlBuilder_.ToString(), System.UriKind.RelativeOrAbsolute);

                    var response__ = await client__.SendAsync(request__, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    var disposeResponse__ = true;
                    try
                    {
                        var headers__ = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>();
                        foreach (var item_ in response__.Headers)
                            headers__[item_.Key] = item_.Value;
                        if (response__.Content != null && response__.Content.Headers != null)
                        {
                            foreach (var item_ in response__.Content.Headers)
                                headers__[item_.Key] = item_.Value;
                        }

                        var status_ = (int)response__.StatusCode;
                        if (status_ == 200)
                        {
                            // Deserializes straight into DefaultRoleConfigView; a null result
                            // throws, so any returned value is non-null.
                            var objectResponse_ = await ReadObjectResponseAsync<Dratavo.IoT.ManagementServer.WebEntities.Settings.DefaultRoleConfigView>(response__, headers__, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new SwaggerException("Response was null which was not expected.", status_, objectResponse_.Text, headers__, null);
                            }
                            return objectResponse_.Object;
                        }
                        else
                        if (status_ == 404)
                        {
                            // A 404 is read as ErrorView and thrown with "Config not found"; a
                            // missing config never produces a null return, so a caller that wants
                            // a fallback has to catch SwaggerException<ErrorView> and check
                            // StatusCode 404.
                            var objectResponse_ = await ReadObjectResponseAsync<Dratavo.IoT.ManagementServer.WebEntities.ErrorView>(response__, headers__, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new SwaggerException("Response was null which was not expected.", status_, objectResponse_.Text, headers__, null);
                            }
                            throw new SwaggerException<Dratavo.IoT.ManagementServer.WebEntities.ErrorView>("Config not found", status_, objectResponse_.Text, headers__, objectResponse_.Object, null);
                        }
                        else
                        if (status_ == 500)
                        {
                            // 500 follows the same ErrorView pattern as every other method here.
                            var objectResponse_ = await ReadObjectResponseAsync<Dratavo.IoT.ManagementServer.WebEntities.ErrorView>(response__, headers__, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new SwaggerException("Response was null which was not expected.", status_, objectResponse_.Text, headers__, null);
                            }
                            throw new SwaggerException<Dratavo.IoT.ManagementServer.WebEntities.ErrorView>("Internal system errors.", status_, objectResponse_.Text, headers__, objectResponse_.Object, null);
                        }
                        else
                        {
                            // Codes other than 200, 404 and 500 land here; a 400 from this GET,
                            // for instance, gives "...not expected (400).".
                            var responseText_ = ( response__.Content == null ) ? null : await response__.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new SwaggerException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseText_, headers__, null);
                        }
                    }
                    finally
                    {
                        // The response is released on every exit from the try block.
                        if (disposeResponse__)
                            response__.Dispose();
                    }
                }
            }
            finally
            {
                if (disposeClient__)
                    client__.Dispose();
            }
        }

        /// <summary>
        /// Reads the unique-group-names config from GET api/settings/unique-group-names. The flow
        /// matches GetDefaultUserRoleAsync step for step, differing only in the path and in the
        /// result type UniqueGroupNamesConfigView.
        /// </summary>
        public virtual async System.Threading.Tasks.Task<Dratavo.IoT.ManagementServer.WebEntities.Settings.UniqueGroupNamesConfigView> GetUniqueGroupNamesConfigAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            System.Net.Http.HttpClient client__ = _httpClient;
            var disposeClient__ = false;
            try
            {
                using (var request__ = await CreateHttpRequestMessageAsync(cancellationToken).ConfigureAwait(false))
                {
                    request__.Method = new System.Net.Http.HttpMethod("GET");
                    request__.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                    var urlBuilder_ = new System.Text.StringBuilder();
                    if (!string.IsNullOrEmpty(_baseUrl)) urlBuilder_.Append(_baseUrl);
                    // The path shared with SetUniqueGroupNamesConfigAsync, which writes the same
                    // resource with PUT.
                    urlBuilder_.Append("api/settings/unique-group-names");

                    request__.RequestUri = new System.Uri(urlBuilder_.ToString(), System.UriKind.RelativeOrAbsolute);

                    var response__ = await client__.SendAsync(request__, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    var disposeResponse__ = true;
                    try
                    {
                        var headers__ = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>();
                        foreach (var item_ in response__.Headers)
                            headers__[item_.Key] = item_.Value;
                        if (response__.Content != null && response__.Content.Headers != null)
                        {
                            foreach (var item_ in response__.Content.Headers)
                                headers__[item_.Key] = item_.Value;
                        }

                        var status_ = (int)response__.StatusCode;
                        if (status_ == 200)
                        {
                            // A 200 body that yields no UniqueGroupNamesConfigView throws, so the
                            // method returns a non-null value or fails.
                            var objectResponse_ = await ReadObjectResponseAsync<Dratavo.IoT.ManagementServer.WebEntities.Settings.UniqueGroupNamesConfigView>(response__, headers__, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new SwaggerException("Response was null which was not expected.", status_, objectResponse_.Text, headers__, null);
                            }
                            return objectResponse_.Object;
                        }
                        else
                        if (status_ == 404)
                        {
                            // As with the default role, a 404 becomes SwaggerException<ErrorView>
                            // with "Config not found" rather than a null result.
                            var objectResponse_ = await ReadObjectResponseAsync<Dratavo.IoT.ManagementServer.WebEntities.ErrorView>(response__, headers__, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new SwaggerException("Response was null which was not expected.", status_, objectResponse_.Text, headers__, null);
                            }
                            throw new SwaggerException<Dratavo.IoT.ManagementServer.WebEntities.ErrorView>("Config not found", status_, objectResponse_.Text, headers__, objectResponse_.Object, null);
                        }
                        else
                        if (status_ == 500)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<Dratavo.IoT.ManagementServer.WebEntities.ErrorView>(response__, headers__, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new SwaggerException("Response was null which was not expected.", status_, objectResponse_.Text, headers__, null);
                            }
                            throw new SwaggerException<Dratavo.IoT.ManagementServer.WebEntities.ErrorView>("Internal system errors.", status_, objectResponse_.Text, headers__, objectResponse_.Object, null);
                        }
                        else
                        {
                            // Any other code, such as 401 or 403, throws with the raw body text
                            // and the merged headers.
                            var responseText_ = ( response__.Content == null ) ? null : await response__.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new SwaggerException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseText_, headers__, null);
                        }
                    }
                    finally
                    {
                        if (disposeResponse__)
                            response__.Dispose();
                    }
                }
            }
            finally
            {
                // disposeClient__ is still false here, so the shared client is not disposed.
                if (disposeClient__)
                    client__.Dispose();
            }
        }

        /// <param name="uniqueGroupNamesConfig">The group names configuration to set.</param>
        /// <exception cref="SwaggerException">A server side error occurred.</exception>
        public virtual async System.Threading.Tasks.Task SetUniqueGroupNamesConfigAsync(Dratavo.IoT.ManagementServer.WebEntities.Settings.UniqueGroupNamesConfigView uniqueGroupNamesConfig = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // Writes UniqueGroupNamesConfigView with PUT to api/settings/unique-group-names; the
            // status handling is identical to SetDefaultUserRoleAsync: 200 succeeds, 400 and 500
            // throw with ErrorView, and anything else throws generically.
            System.Net.Http.HttpClient client__ = _httpClient;
            var disposeClient__ = false;
            try
            {
                using (var request__ = await CreateHttpRequestMessageAsync(cancellationToken).ConfigureAwait(false))
                {
                    // A null config, which is the parameter default, is serialized to the literal
                    // null and still sent.
                    var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(uniqueGroupNamesConfig, JsonSerializerSettings));
                    content_.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
                    request__.Content = content_;
                    request__.Method = new System.Net.Http.HttpMethod("PUT");

                    var urlBuilder_ = new System.Text.StringBuilder();
                    if (!string.IsNullOrEmpty(_baseUrl)) urlBuilder_.Append(_baseUrl);
                    // Matches the GET path in GetUniqueGroupNamesConfigAsync.
                    urlBuilder_.Append("api/settings/unique-group-names");

                    request__.RequestUri = new System.Uri(urlBuilder_.ToString(), System.UriKind.RelativeOrAbsolute);

                    var response__ = await client__.SendAsync(request__, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    var disposeResponse__ = true;
                    try
                    {
                        var headers__ = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>();
                        foreach (var item_ in response__.Headers)
                            headers__[item_.Key] = item_.Value;
                        if (response__.Content != null && response__.Content.Headers != null)
                        {
                            foreach (var item_ in response__.Content.Headers)
                                headers__[item_.Key] = item_.Value;
                        }

                        var status_ = (int)response__.StatusCode;
                        // Success returns immediately; the body, if any, is dropped when the
                        // response is disposed in the finally block.
                        if (status_ == 200)
                        {
                            return;
                        }
                        else
                        if (status_ == 400)
                        {
                            // A 400 yields "Invalid input parameters" with the ErrorView the
                            // server sent; if that body does not deserialize, the plain
                            // SwaggerException above it is thrown instead.
                            var objectResponse_ = await ReadObjectResponseAsync<Dratavo.IoT.ManagementServer.WebEntities.ErrorView>(response__, headers__, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new SwaggerException("Response was null which was not expected.", status_, objectResponse_.Text, headers__, null);
                            }
                            throw new SwaggerException<Dratavo.IoT.ManagementServer.WebEntities.ErrorView>("Invalid input parameters", status_, objectResponse_.Text, headers__, objectResponse_.Object, null);
                        }
                        else
                        if (status_ == 500)
                        {
                            // 500 handling matches the other methods, with the ErrorView attached
                            // to the exception.
                            var objectResponse_ = await ReadObjectResponseAsync<Dratavo.IoT.ManagementServer.WebEntities.ErrorView>(response__, headers__, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new SwaggerException("Response was null which was not expected.", status_, objectResponse_.Text, headers__, null);
                            }
                            throw new SwaggerException<Dratavo.IoT.ManagementServer.WebEntities.ErrorView>("Internal system errors.", status_, objectResponse_.Text, headers__, objectResponse_.Object, null);
                        }
                        else
                        {
                            // Status codes with no branch of their own, including 204 and 404,
                            // throw here.
                            var responseText_ = ( response__.Content == null ) ? null : await response__.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new SwaggerException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseText_, headers__, null);
                        }
                    }
                    finally
                    {
                        if (disposeResponse__)
                            response__.Dispose();
                    }
                }
            }
            finally
            {
                // The shared client stays open because the flag was never set to true.
                if (disposeClient__)
                    client__.Dispose();
            }
        }

        /// <param name="feLoginTimeoutConfigView">The FE refresh token timeout configuration to set.</param>
        /// <exception cref="SwaggerException">A server side error occurred.</exception>
        public virtual async System.Threading.Tasks.Task SetFeLoginTimeoutConfigAsync(Dratavo.IoT.ManagementServer.WebEntities.Settings.FeLoginTimeoutConfigView feLoginTimeoutConfigView = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // Writes FeLoginTimeoutConfigView with PUT to api/settings/fe-refresh-token; among
            // these methods this path has no matching getter, so the value sent cannot be read
            // back through this client.
            System.Net.Http.HttpClient client__ = _httpClient;
            var disposeClient__ = false;
            try
            {
                using (var request__ = await CreateHttpRequestMessageAsync(cancellationToken).ConfigureAwait(false))
                {
                    // Serializes with the same JsonSerializerSettings as the other setters, so any
                    // naming or null-handling rules in those settings apply to this body too.
                    var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(feLoginTimeoutConfigView, JsonSerializerSettings));
                    // Overrides StringContent's default text/plain type so the server receives
                    // application/json.
                    content_.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
                    request__.Content = content_;
                    request__.Method = new System.Net.Http.HttpMethod("PUT");

                    var urlBuilder_ = new System.Text.StringBuilder();
                    if (!string.IsNullOrEmpty(_baseUrl)) urlBuilder_.Append(_baseUrl);
                    // The path name differs from the method and parameter names; requests go to
                    // fe-refresh-token.
                    urlBuilder_.Append("api/settings/fe-refresh-token");

                    request__.RequestUri = new System.Uri(urlBuilder_.ToString(), System.UriKind.RelativeOrAbsolute);

                    var response__ = await client__.SendAsync(request__, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    var disposeResponse__ = true;
                    try
                    {
                        var headers__ = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>();
                        foreach (var item_ in response__.Headers)
                            headers__[item_.Key] = item_.Value;
                        if (response__.Content != null && response__.Content.Headers != null)
                        {
                            foreach (var item_ in response__.Content.Headers)
                                headers__[item_.Key] = item_.Value;
                        }

                        var status_ = (int)response__.StatusCode;
                        // Only 200 counts as success; any other 2xx code takes the final branch
                        // and throws.
                        if (status_ == 200)
                        {
                            return;
                        }
                        else
                        if (status_ == 400)
                        {
                            // A 400 response carries an ErrorView, thrown as
                            // SwaggerException<ErrorView> with "Invalid input parameters".
                            var objectResponse_ = await ReadObjectResponseAsync<Dratavo.IoT.ManagementServer.WebEntities.ErrorView>(response__, headers__, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new SwaggerException("Response was null which was not expected.", status_, objectResponse_.Text, headers__, null);
                            }
                            throw new SwaggerException<Dratavo.IoT.ManagementServer.WebEntities.ErrorView>("Invalid input parameters", status_, objectResponse_.Text, headers__, objectResponse_.Object, null);
                        }
                        else
                        if (status_ == 500)
                        {
                            // A 500 response is handled the same way as in the other methods, with
                            // "Internal system errors." as the message.
                            var objectResponse_ = await ReadObjectResponseAsync<Dratavo.IoT.ManagementServer.WebEntities.ErrorView>(response__, headers__, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new SwaggerException("Response was null which was not expected.", status_, objectResponse_.Text, headers__, null);
                            }
                            throw new SwaggerException<Dratavo.IoT.ManagementServer.WebEntities.ErrorView>("Internal system errors.", status_, objectResponse_.Text, headers__, objectResponse_.Object, null);
                        }
                        else
                        {
                            // Unlisted codes throw SwaggerException carrying the status, the raw
                            // text (null when there is no content) and the merged headers.
                            var responseText_ = ( response__.Content == null ) ? null : await response__.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new SwaggerException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseText_, headers__, null);
                        }
                    }
                    finally
                    {
                        // The response is disposed on success and on every exception path.
                        if (disposeResponse__)
                            response__.Dispose();
                    }
                }
            }
            finally
            {
                // Never disposes the client, because disposeClient__ stays false from its
                // assignment above.
                if (disposeClient__)
                    client__.Dispose();
            }
        }

    }
}
