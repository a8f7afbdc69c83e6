using Dratavo.NetStandard.Abstractions;

namespace Dratavo.CloudLink.Abstractions
{
    /// <summary>
    /// Required in order to choose a serializer.
    /// </summary>
    /// <returns>A serializer.</returns>
    public delegate IBinarySerializer SerializerSupplier(string cloudLinkId);
}
