/*
 * Sends GET or JSON POST requests through an IHttpClient and reports the outcome through
 * caller-supplied delegates instead of returning a task. Both methods attach the same
 * continuation, which sends a faulted or cancelled task to the failure delegate and a completed
 * one to the success delegate, passing along the proxy Uri the caller gave. The client is disposed
 * once that continuation ends, so each IHttpClient handed in serves exactly one request.
 */
using Dratavo.ERG.Infrastructure;using System;using System.Net;using System.Net.Http;using System.Threading.Tasks;

namespace Dratavo.ERG.Server.HTTPHelper
{
    public sealed class HttpHelper
    {
        public delegate void ProcessHttpResponse(HttpResponseMessage result, Uri proxyAddress);
        public delegate void ProcessHttpResponseException(Exception ex, Uri proxyAddress);

        /// <summary>
        /// Returns as soon as the request has started; the callbacks run later on a continuation
        /// thread.
        /// </summary>
        public void Get(string url, IHttpClient client, Uri proxyAddress, ProcessHttpResponse successCallback, ProcessHttpResponseException failureCallback)
        {
            client.GetAsync(url)                 
            .ContinueWith(
            (task) => { HandlCallBack(client, task, successCallback, failureCallback, proxyAddress);});
        }

        public void Post<Tin>(string url, Tin parameter, IHttpClient client, Uri proxyAddress, ProcessHttpResponse successCallback, ProcessHttpResponseException failureCallback)
        {
            client.PostAsJsonAsync(url, parameter)
             .ContinueWith(
            (task) => { HandlCallBack(client, task, successCallback, failureCallback, proxyAddress);});
        }

        /// <summary>
        /// To handle the call back
        /// </summary>
        /// <param name="client"></param>
        /// <param name="task"></param>
        /// <param name="successCallback"></param>
        /// <param name="failureCallback"></param>
        /// <param name="proxyAddress"></param>
        private static void HandlCallBack(IHttpClient client, Task<HttpResponseMessage> task, ProcessHttpResponse successCallback, ProcessHttpResponseException failureCallback, Uri proxyAddress)
        {
            try
            {
                // A cancelled task is not faulted, so it is reported to the failure callback as
                // well. The client is disposed by the finally block.
                if (task.IsFaulted || task.IsCanceled)
                {
                    if (failureCallback != null)
                    failureCallback(task.Exception ?? (Exception)new TaskCanceledException(task), proxyAddress);
                }
                else
                {
                    if (successCallback != null)
                    successCallback(task.Result, proxyAddress);
                }
            }
            finally
            {
                // Runs even when a callback throws, so the client is released after every request
                // and must not be used again by the caller.
                client.Dispose();
            }
        }
    }
}
