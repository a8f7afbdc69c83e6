using System;

namespace Dratavo.CloudLink.Abstractions
{
    /// <summary>
    /// Required in order to return a URI.
    /// </summary>
    /// <returns>A URI.</returns>
    public delegate Uri UriSupplier(string cloudLinkId);
}
