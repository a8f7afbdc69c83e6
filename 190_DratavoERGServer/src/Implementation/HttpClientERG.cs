/*
 * Wraps an HttpClient behind IHttpClient, forwarding GET, POST, JSON POST and the default headers
 * to the wrapped instance. The wrapper owns the inner client: disposing it disposes that client
 * and clears the reference, after which calls through the wrapper throw a null reference
 * exception.
 */
using Dratavo.ERG.Infrastructure;using Dratavo.ERG.Server.Server;using Dratavo.ERG.Server.Utils;using System;using System.Collections.Generic;using System.Linq;using System.Net;using System.Net.Http;using System.Net.Http.Headers;using System.Text;using System.Threading.Tasks;

namespace Dratavo.ERG.Server.Implementation
{
    public class HttpClientERG : IHttpClient, IDisposable
    {
        private HttpClient _client;

        public HttpClient client
        {
            get
            {
                return _client;
            }
        }

        public HttpClientERG(HttpClient client)
        {
            _client = client;       
        }

        #region IHttpClient Members

        public Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content)
        {
            return client.PostAsync(requestUri, content);
        }

        public HttpRequestHeaders DefaultRequestHeaders
        {
            get {
                return client.DefaultRequestHeaders;
            }
        }

        public Task<HttpResponseMessage> GetAsync(string url)
        {
            return client.GetAsync(url);
        }

        public Task<HttpResponseMessage> PostAsJsonAsync<Tin>(string url, Tin parameter)
        {
            return client.PostAsJsonAsync(url, parameter);
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// to provide memory cleanup functionality
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Exceptions from either step are swallowed, so Dispose never throws to its
                // caller, including HttpHelper's finally block.
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            catch (Exception)
            {

            }
        }


        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                { 
                    // On a second Dispose, _client is already null, so this line throws and the
                    // catch absorbs it, which makes repeated disposal harmless.
                    client.Dispose();
                    _client = null;
                }
                catch
                {
                }
            }
        }
        #endregion
    }
}
