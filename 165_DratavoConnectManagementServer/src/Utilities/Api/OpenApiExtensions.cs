using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using NJsonSchema.Generation;
using NSwag;
using NSwag.AspNetCore;
using NSwag.Generation.AspNetCore;
using NSwag.Generation.Processors;
using NSwag.Generation.Processors.Contexts;
using NSwag.Generation.Processors.Security;
using Dratavo.Connect.ManagementServer.Filters;
using static Dratavo.Connect.ManagementServer.ServerStartup;

namespace Dratavo.Connect.ManagementServer.Utilities.Api;

/// <summary>
/// This class includes all extensions specific to our OpenApi document and ui usages.
/// The OpenApi document is consumed by the C# and NuGet Clients and NSwag is the base library. Please check what is resolved with NSwag before attempting to write additional code.
/// </summary>
public static class OpenApiExtensions
{
    /// <summary>
    /// Specific URL endpoint for public API documentation
    /// </summary>
    public const string PublicSwaggerPageEndpoint = "/api/docs";

    /// <summary>
    /// Specific URL endpoint for internal API documentation
    /// </summary>
    const string InternalSwaggerPageEndpoint = "/api/docs/internal";

    /// <summary>
    /// Configures NSwag to produce an OpenApi document as expected by our internal code generator.
    /// This produces a document named internal including all of our APIs.
    /// </summary>
    public static IServiceCollection ConfigureOpenApiDocForCodeGen(this IServiceCollection services)
    {
        services.AddOpenApiDocument(config => {
            config.DocumentName = "internal";

            config.Title = "Management Server API";
            // With this set, parameters that have no default value are emitted as required, which
            // the generated clients rely on for their method signatures.
            config.RequireParametersWithoutDefault = true;

            // Non-nullable properties are marked required so that the generated clients treat them
            // as non-optional.
            config.SchemaSettings.SchemaProcessors.Add(new MarkAsRequiredIfNonNullableSchemaProcessor());
            config.OperationProcessors.Add(new ApiVersionProcessor());
            config.DocumentProcessors.Add(new OpenApiDocumentProcessor());
            // This filter keeps only routes outside /api/v1, so the generated clients never see v1
            // endpoints; unversioned routes stay in, and the public description calls them
            // equivalent to v1.
            config.AddOperationFilter(NotV1Routes);
        });
        return services;
    }

    /// <summary>
    /// Matching is case-insensitive and by prefix, so "/API/V1/..." is dropped too, and so would be
    /// any path such as "/api/v10" or "/api/v1x".
    /// </summary>
    static bool NotV1Routes(OperationProcessorContext ctx) => !ctx.OperationDescription.Path.StartsWith("/api/v1", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Configures NSwag to produce and OpenApi document specific to UI generation .
    /// This produces a document named internal including all of our APIs.
    /// </summary>
    public static IServiceCollection ConfigureOpenApiDocInternal(this IServiceCollection services, string productVersion)
    {
        // The link points at /Connect/api/docs, which assumes the web base path is /Connect; with
        // another base path it leads elsewhere.
        var document = $$"""
            These are <b>Internal</b> API specs contains every API of DRATAVO Connect. Click <a href="/Connect/api/docs">here</a> for Public API specs that are maintained for public usage.
            """;

        // This also uses the DocumentName "internal", as ConfigureOpenApiDocForCodeGen does; only
        // one of the two should be registered in a host, or two generators share one document
        // name.
        services.AddOpenApiDocument(config => {
            config.DocumentName = "internal";

            config.Title = "Management Server Internal API";
            config.Version = productVersion;
            config.Description = document;
            config.RequireParametersWithoutDefault = true;

            config.SchemaSettings.SchemaProcessors.Add(new MarkAsRequiredIfNonNullableSchemaProcessor());
            config.OperationProcessors.Add(new OperationSecurityScopeProcessor("oauth2"));
            config.DocumentProcessors.Add(new OpenApiDocumentProcessor());
            config.AddOperationFilter(NotV1Routes);
        });

        return services;
    }

    /// <summary>
    /// Configures NSwag to produce an OpenApi document for public API marked by IsPublicApi method.
    /// </summary>
    public static IServiceCollection ConfigureOpenApiDocPublic(this IServiceCollection services, string productVersion)
    {
        services.AddOpenApiDocument(config => {
            config.DocumentName = "public";

            config.Title = "Management Server Public API";
            config.Version = productVersion;
            config.Description = GetPublicDocumentDescriptionHtml();
            config.RequireParametersWithoutDefault = true;

            // Public schemas allow extra properties, so external clients validating against the
            // spec accept fields added to responses later.
            config.SchemaSettings.AlwaysAllowAdditionalObjectProperties = true;
            config.SchemaSettings.SchemaProcessors.Add(new MarkAsRequiredIfNonNullableSchemaProcessor());
            config.OperationProcessors.Add(new OperationSecurityScopeProcessor("oauth2"));

            // Only include APIs with the custom attribute applied
            config.DocumentProcessors.Add(new OpenApiDocumentProcessor());
            // Only action methods carrying PublicApiMethodAttribute, directly or inherited, reach
            // the public document; v1 routes are not filtered out here.
            config.AddOperationFilter(IsPublicApi);
        });
        return services;
    }

    /// <summary>
    /// GetCustomAttributes with inherit true also finds the attribute on a base method that an
    /// override replaces.
    /// </summary>
    static bool IsPublicApi(OperationProcessorContext ctx) => ctx.MethodInfo.GetCustomAttributes(typeof(PublicApiMethodAttribute), true).Length != 0;

    /// <summary>
    /// Defines the ui and openapi document setup
    /// </summary>
    public static void UseOpenApiDocsWithSwaggerUi(this WebApplication app, string webBasePath)
    {
        app.UseOpenApi(settings => {
            // {documentName} is filled with "internal" or "public" from the DocumentName values,
            // and the two UI pages below hard-code exactly those paths; a renamed document must
            // also be renamed in DocumentPath.
            settings.Path = "/swagger/{documentName}/swagger.json";

            // PostProcess runs on every request for a document, so the base path and security
            // scheme are applied to internal and public documents alike, each time one is served.
            settings.PostProcess = (document, _) => {
                // The token URL below is built from this same base path, so a base path with a
                // trailing slash would produce a doubled slash in the token endpoint.
                document.BasePath = webBasePath;

                // Including OAuth (v2) support directly in openapi json
                var oAuthSecurityScheme = new OpenApiSecurityScheme
                {
                    Type = OpenApiSecuritySchemeType.OAuth2,
                    Description = "OAuth2 resource owner password credentials",
                    Flow = OpenApiOAuth2Flow.Password,
                    TokenUrl = webBasePath + "/token"
                };

                // The scheme is registered under the key "oauth2", the same name both UI documents
                // scope their operations with (78, 101); the Swagger UI sign-in only attaches
                // the token when these names line up, so check both sides before renaming either
                // one.
                document.SecurityDefinitions.Add("oauth2", oAuthSecurityScheme);
            };
        });

        app.UseSwaggerUi(settings => {
            settings.Path = PublicSwaggerPageEndpoint;
            settings.EnableTryItOut = true;
            settings.DocumentTitle = "Connect Public API";
            settings.DocumentPath = "/swagger/public/swagger.json";
            // Operations are sorted by HTTP method instead of the declared order, on both pages.
            settings.OperationsSorter = "method";
            settings.OAuth2Client = new OAuth2ClientSettings
            {
                AppName = "DRATAVO Connect",
                Realm = "swagger-realm",
            };
        });

        app.UseSwaggerUi(settings => {
            settings.Path = InternalSwaggerPageEndpoint;
            settings.EnableTryItOut = true;
            settings.DocumentTitle = "Connect Internal API";
            settings.DocumentPath = "/swagger/internal/swagger.json";
            settings.OperationsSorter = "method";
            settings.OAuth2Client = new OAuth2ClientSettings
            {
                AppName = "DRATAVO Connect",
                Realm = "swagger-realm",
            };
            // The internal page has a differently colored top bar so it is not mistaken for the
            // public one.
            settings.CustomInlineStyles = ".topbar { background-color: #000080 !important }";
        });
    }

    static string GetPublicDocumentDescriptionHtml() => """
        For compatibility reason, API without version in URL is equivalent to v1.


        <h2>Authentication</h2>

        To call the Connect API successfully, you must authenticate to the authorization server and receive an access token to use in subsequent API calls.

        At a minimum you must:
        <ul>
        <li>Possess a Connect’s username and password</li>
        <li>Have added your application as an API client, and possess its Client ID and Client secret.</li>
        </ul>

        <h3>Request an Access Token</h3>

        Make a POST request using password grant type.

        <pre>
        POST https://server.domain.tld/Connect/token HTTP/1.1
        Content-Type: application/x-www-form-urlencoded
        grant_type=password&client_id=[cid]&client_secret=[csecret]&username=[username]&password=[password]
        </pre>

        If sucessful, the response header will set cookie to the token.
        In response, the body will also contain the following properties:
        <ul>
           <li>access_token: The access token to be used in every subsequent API request.</li>
           <li>token_type: The type of token. Will always be set to bearer.</li>
           <li>expires_in: The value in seconds of the token validity. If the token is expired, the client needs to issue an additional token request to retrieve a new token value.</li>
           <li>refresh_token: The refresh token can be use in refresh_token flow to get a new access_token.</li>
        </ul>

        Example of the responses:
        <ul>
            <li>
                200 OK
                <pre>{"access_token":"XYZ","token_type":"bearer","expires_in":1199,"refresh_token":"GUID"}</pre>
            </li>
            <li>
                400 BAD REQUEST
                <pre>{"error":"invalid_grant","error_description":"{"errorCode":162,"parameter":"userName, password"}"}</pre>
            </li>
        </ul>

        <h3>Using an Access Token</h3>
        After retrieving an access token it can be used to authenticate every other API call by including it in the Authorization: header of that call with the type Bearer.

        Example of a subsequent API request:

        <pre>
        POST https://server.domain.tld/Connect/api/devices HTTP/1.1
        Authorization: Bearer [access_token]
        </pre>

        <h3>Using refresh token</h3>
        Make a POST request using refresh_token grant type to receive a new access token.

        <pre>
        POST https://server.domain.tld/Connect/token HTTP/1.1
        Content-Type: application/x-www-form-urlencoded
        grant_type=refresh_token&client_id=[cid]&client_secret=[csecret]&refresh_token=[GUID]
        </pre>
        """;
}
