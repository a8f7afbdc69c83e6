/*
 * Registers CMX server connection details and relays GET requests to that server. AddCmx validates
 * the details, stores them through the repository and returns the repository key as a token.
 * GetData and GetFloorImage look the details up by that token and set basic authentication on the
 * shared HTTP handler. They build the target URL from the stored server URL and the request's
 * relative path, and return the body as text or bytes. Both block the calling thread until the
 * asynchronous request finishes.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.CloudLink.Abstractions.CmxServices;
using Dratavo.CloudLink.Abstractions.Exceptions;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CmxServices.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CmxServices.Responses;
using Dratavo.CloudLink.Common;
using Dratavo.CloudLink.Services.Api.Services;

namespace Dratavo.CloudLink.GrpcServer.Services.CmxServices
{
    /// <inheritdoc />
    public class CmxService : ICmxService
    {
        private readonly ICmxInfoRepository _cmxInfoRepository;
        /// <summary>
        /// Shared by all requests this service makes; the helpers set basic authentication on it
        /// before each GET.
        /// </summary>
        private readonly IHttpRequestHandler _httpRequestHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="CmxService" /> class.
        /// </summary>
        /// <param name="cmxInfoRepository"> The c mx information repository.</param>
        /// <param name="httpRequestHandler">The http request handler.</param>
        public CmxService(ICmxInfoRepository cmxInfoRepository, IHttpRequestHandler httpRequestHandler)
        {
            _cmxInfoRepository = cmxInfoRepository ?? throw new ArgumentNullException(nameof(cmxInfoRepository));
            _httpRequestHandler = httpRequestHandler ?? throw new ArgumentNullException(nameof(httpRequestHandler));
        }

        /// <inheritdoc />
        public AddCmxResponse AddCmx(CmxInfo request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            // Whitespace-only values count as missing and raise ArgumentNullException, as null
            // values do.
            if (string.IsNullOrWhiteSpace(request.ServerUrl)) throw new ArgumentNullException(nameof(request.ServerUrl));
            if (string.IsNullOrWhiteSpace(request.UserName)) throw new ArgumentNullException(nameof(request.UserName));
            if (string.IsNullOrWhiteSpace(request.Password)) throw new ArgumentNullException(nameof(request.Password));
            // An empty Guid is treated as absent.
            if (request.UniqueCharacteristic == Guid.Empty) throw new ArgumentNullException(nameof(request.UniqueCharacteristic));

            // The key returned by the repository goes back as Token, which later requests pass as
            // CmxToken.
            var key = _cmxInfoRepository.Add(request);

            return new AddCmxResponse { Token = key };
        }

        /// <inheritdoc />
        public CmxFloorImageResponse GetFloorImage(CmxRequest cmxRequest)
        {
            ValidateRequest(cmxRequest);

            // GetAwaiter().GetResult() blocks until the task ends and rethrows its exception
            // directly, not wrapped in AggregateException.
            return ProcessFloorImageRequest(cmxRequest).GetAwaiter().GetResult();
        }

        /// <inheritdoc />
        public CmxResponse GetData(CmxRequest cmxRequest)
        {
            ValidateRequest(cmxRequest);

            return ProcessRequest(cmxRequest).GetAwaiter().GetResult();
        }

        private CmxInfo VerifyInfo(CmxRequest cmxRequest)
        {
            // An unknown token yields null here. It is turned into MissingConfigurationException
            // with a ConfigurationRequired entry and the default exception code.
            var cmxInfo = _cmxInfoRepository.GetByKey(cmxRequest.CmxToken);
            if (cmxInfo == null)
            {
                throw new MissingConfigurationException("CMX information not available.", new[] { ("ConfigurationRequired", default(ExceptionCodes)) });
            }

            return cmxInfo;
        }

        private async Task<CmxResponse> ProcessRequest(CmxRequest cmxRequest)
        {
            var cmxInfo = VerifyInfo(cmxRequest);

            _httpRequestHandler.AddBasicAuthentication(cmxInfo.UserName, cmxInfo.Password);

            var response = await _httpRequestHandler.GetAsync(BuildRequestUri(cmxInfo.ServerUrl, cmxRequest.RelativePath)).ConfigureAwait(false);
            // A non-success status throws HttpRequestException before the body is read.
            response.EnsureSuccessStatusCode();

            var cmxResponse = new CmxResponse
            {
                Content = await response.Content.ReadAsStringAsync().ConfigureAwait(false)
            };

            // Awaiting Task.FromResult gives back the same object, so this returns cmxResponse as
            // built.
            return await Task.FromResult(cmxResponse).ConfigureAwait(false);
        }

        private async Task<CmxFloorImageResponse> ProcessFloorImageRequest(CmxRequest cmxRequest)
        {
            var cmxInfo = VerifyInfo(cmxRequest);

            _httpRequestHandler.AddBasicAuthentication(cmxInfo.UserName, cmxInfo.Password);

            var response = await _httpRequestHandler.GetAsync(BuildRequestUri(cmxInfo.ServerUrl, cmxRequest.RelativePath)).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();

            var cmxResponse = new CmxFloorImageResponse
            {
                ImageContent = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false)
            };

            return await Task.FromResult(cmxResponse).ConfigureAwait(false);
        }

        /// <summary>
        /// Resolves relativePath against serverUrl with standard URI rules, then compares scheme,
        /// host, port and user info case-insensitively. With a server path of base/, the relative
        /// path maps/1 becomes base/maps/1 on the same host, and a leading slash replaces the path
        /// but keeps the host. An absolute URL, or a path starting with //, that names another
        /// host, scheme, port or user info compares unequal and is rejected.
        /// </summary>
        private static string BuildRequestUri(string serverUrl, string relativePath)
        {
            var baseUri = new Uri(serverUrl);
            var requestUri = new Uri(baseUri, relativePath);

            if (Uri.Compare(baseUri, requestUri, UriComponents.SchemeAndServer | UriComponents.UserInfo, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) != 0)
            {
                throw new ArgumentException("The relative path must refer to the configured CMX server.", nameof(relativePath));
            }

            // OriginalString of the combined Uri is the resolved absolute text, not the caller's
            // relative path.
            return requestUri.OriginalString;
        }

        private void ValidateRequest(CmxRequest cmxRequest)
        {
            // Only a null request is checked here; the token and path are checked when the request
            // is processed.
            if (cmxRequest == null) throw new ArgumentNullException(nameof(cmxRequest));
        }

        /// <inheritdoc />
        public void SetCmxInfoToBroadcast(CmxInfo request)
        {
            // Every call throws.
            throw new NotSupportedException();
        }
    }
}
