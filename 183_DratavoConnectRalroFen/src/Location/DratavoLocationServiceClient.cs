namespace Dratavo.Connect.RalroFen.Location;

using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading.Tasks;

using Serilog;

using LocationService;

/// <inheritdoc />
public class DratavoLocationServiceClient : IDratavoLocationServiceClient
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType!);
    private readonly ILocationService locationService;

    public DratavoLocationServiceClient(ILocationService locationService)
    {
        this.locationService = locationService;
    }

    /// <inheritdoc />
    public async Task<string> GetBingMapKeyAsync(string installationId, string registrationCode,
        IPAddress remoteEndpoint, bool isLocalRequest)
    {
        // The current culture's LCID is sent along with the installation identity.
        var mcInstallationData = new McInstallationData
        {
            Lcid = CultureInfo.CurrentCulture.LCID,
            InstallationId = installationId,
            RegistrationCode = registrationCode
        };
        // Only a key is requested, so the history, locate and track counts stay at zero.
        var parameters = new AccessRequestParameters
        {
            ClientIp = GetCallerAddress(remoteEndpoint, isLocalRequest),
            HistoryCount = 0,
            LocateCount = 0,
            TrackCount = 0
        };

        var request = new GetKeyRequest
        {
            dataMcInstallation = mcInstallationData,
            requestParameters = parameters
        };

        Log.Debug("Requesting Bing Maps key from DRATAVO Location Service");
        var response = await this.locationService.GetKeyAsync(request).ConfigureAwait(false);
        // A non-empty GetKeyResult carries the service's error text; an empty or null result means
        // the key is valid.
        if (!string.IsNullOrEmpty(response.GetKeyResult))
        {
            Log.Warning("Error getting Bing Maps Key: {GetKeyResult}", response.GetKeyResult);
            // The error is raised as a FaultException, so callers see the same exception type they
            // would see for a service fault.
            throw new FaultException(response.GetKeyResult);
        }

        Log.Debug("Successfully retrieved Bing Map key");
        return response.key;
    }

    /// <summary>
    /// Returns the remote address unless the request is local or no address is known. In those
    /// cases it uses this machine's first IPv4 address.
    /// </summary>
    private static string GetCallerAddress(IPAddress? remoteEndpoint, bool isLocalRequest)
    {
        if (remoteEndpoint != null && !isLocalRequest)
        {
            return remoteEndpoint.ToString();
        }

        var addresses = Dns.GetHostAddresses(Dns.GetHostName());
        foreach (var address in addresses)
        {
            // Only IPv4 addresses are accepted; IPv6 addresses are skipped.
            if (address.AddressFamily == AddressFamily.InterNetwork)
            {
                return address.ToString();
            }
        }

        // This is reached only when the host has no IPv4 address at all.
        throw new InvalidOperationException("Unable to resolve the local machine's IP address.");
    }
}
