using System;
using Dratavo.Cryptography.Scep.Transport.Request;

namespace Dratavo.Cryptography.Scep.Transport
{
    /// <summary>
    ///     Base class for SCEP transport implementations.
    /// </summary>
    public abstract class Transport
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="Transport" /> class with the specified target URL.
        /// </summary>
        /// <param name="url">The URL of the SCEP server that this transport will communicate with.</param>
        /// <remarks>
        ///     The URL is stored and made available for derived classes and external code through the
        ///     <see cref="Url" /> property.
        /// </remarks>
        protected Transport(Uri url)
        {
            // Stored without validation; GetUrl relies on this being absolute, since AbsoluteUri
            // throws on a relative Uri.
            Url = url;
        }

        /// <summary>
        ///     Gets the absolute URI of the SCEP server associated with this transport instance.
        /// </summary>
        /// <value>
        ///     A fully qualified <see cref="Uri" /> that represents the base address and port used for SCEP
        ///     operations.
        /// </value>
        public Uri Url { get; protected set; }

        /// <summary>
        ///     Builds the URI for a SCEP operation by appending an <c>operation</c> query parameter holding the
        ///     specified operation name to the base URL.
        /// </summary>
        /// <param name="op">The SCEP operation whose <c>Name</c> is appended to the query string.</param>
        /// <returns>
        ///     A <see cref="Uri" /> representing the complete endpoint, e.g.
        ///     <code>{Url}?operation={op.Name}</code>.
        /// </returns>
        protected Uri GetUrl(Operation op)
        {
            return new Uri(Url.AbsoluteUri + "?operation=" + op.Name);
        }
    }
}
