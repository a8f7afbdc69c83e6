/*
 * Contract for getting a Bing Maps key for an installation, given the requesting address.
 */
using System.Net;

namespace Dratavo.Connect.RalroFen.Location;

public interface IDratavoLocationServiceClient
{
    Task<string> GetBingMapKeyAsync(string installationId, string registrationCode, IPAddress remoteEndpoint, bool isLocalRequest);
}
