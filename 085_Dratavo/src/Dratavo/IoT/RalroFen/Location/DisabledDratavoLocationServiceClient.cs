namespace Dratavo.IoT.RalroFen.Location;

using System.Reflection;
using System.Threading.Tasks;
using Serilog;

/// <inheritdoc />
public class DisabledDratavoLocationServiceClient : IDratavoLocationServiceClient
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType!);

    /// <inheritdoc />
    public Task<string> GetBingMapKeyAsync(string installationId, string registrationCode, System.Net.IPAddress remoteEndpoint, bool isLocalRequest)
    {
        // Callers receive an empty key instead of an exception, so they must treat an empty string
        // as meaning no map key is available.
        Log.Warning("DRATAVO Location Service is disabled for this build. Returning empty Bing Maps key.");
        return Task.FromResult(string.Empty);
    }
}
