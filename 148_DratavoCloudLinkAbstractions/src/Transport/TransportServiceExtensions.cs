using Dratavo.CloudLink.Abstractions.Data;
using System;
using System.Linq.Expressions;

namespace Dratavo.CloudLink.Abstractions.Transport
{
    /// <summary>
    /// Provides extension methods for <see cref="ITransportService"/>.
    /// </summary>
    public static class TransportServiceExtensions
    {
        /// <summary>
        /// Sends a request to AnyNode and expects a response. Throws and exception if there is no response.
        /// </summary>
        /// <typeparam name="TRequest">The type of the action request.</typeparam>
        /// <typeparam name="TResponse">The type of the action response.</typeparam>
        /// <typeparam name="T">The type of the instance that wraps a concrete service.</typeparam>
        /// <param name="service">The transport service.</param>
        /// <param name="request">The action request.</param>
        /// <param name="expression">The instance that is executing the request.</param>
        /// <returns>The action response.</returns>
        public static TResponse RequestResponse<TRequest, TResponse, T>(
           this ITransportService service,
           TRequest request,
           Expression<Func<T, Func<TRequest, TResponse>>> expression)
        {
            // Only the request is checked; a null expression fails inside GetName, and a null
            // service fails on the call below.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // AnyNode delivery lets any one node take the request; the action name comes from the
            // expression.
            var response = service.RequestResponse<TRequest, TResponse>(
                RemoteAction.GetName(expression),
                request,
                RequestDeliveryType.AnyNode);

            // Only the payload is returned; the envelope returned by the transport is dropped.
            return response.Response;
        }
    }
}
