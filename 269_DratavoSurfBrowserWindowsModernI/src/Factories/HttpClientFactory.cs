/*
 * Creates HttpClient instances with a set base address, either the fixed category service address
 * or one given by the caller.
 */
using System;
using System.Net.Http;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Factories
{
    /// <see cref="IHttpClientFactory" />
    internal sealed class HttpClientFactory : IHttpClientFactory
    {
        private const string _categoryServiceBaseAddress = "https://urlcategories.example/urlfiltering/api/";

        /// <see cref="IHttpClientFactory" />
        public HttpClient CreateClientForCategoryService()
        {
            // The fixed address ends with a slash, so relative request paths are appended after
            // its last segment instead of replacing it.
            return Create(_categoryServiceBaseAddress);
        }

        ///<see cref="IHttpClientFactory" />
        public HttpClient Create(string baseAddress)
        {
            // A null or blank address throws; a non-blank string that is not an absolute URI makes
            // the Uri constructor throw instead.
            if (string.IsNullOrWhiteSpace(baseAddress))
            {
                throw new ArgumentException(nameof(baseAddress));
            }
            // Each call returns a new client, which the caller owns and must dispose.
            return new HttpClient { BaseAddress = new Uri(baseAddress) };
        }
    }
}
