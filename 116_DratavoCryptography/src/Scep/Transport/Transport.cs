using System;

namespace Dratavo.Cryptography.Scep.Transport
{
    /// <summary>
    /// Base for transports that address a fixed service URL. Every operation URL starts with
    /// "?operation=&lt;name&gt;".
    /// </summary>
    public abstract class Transport
    {
        protected Transport(Uri url)
        {
            Url = url;
        }

        public Uri Url { get; protected set; }

        protected Uri GetUrl(Request.Operation op)
        {
            return new Uri(Url.AbsoluteUri + "?operation=" + op.Name);
        }
    }
}
