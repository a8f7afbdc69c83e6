/*
 * Asks a COM object, created from a fixed CLSID and used through late binding, whether the machine
 * currently reports internet connectivity.
 */
namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Utils
{
    using System;

    internal static class NetworkUtils
    {
        public static bool IsInternetAvailable()
        {
            dynamic networkListService =
                Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")));
            return networkListService.IsConnectedToInternet;
        }
    }
}
