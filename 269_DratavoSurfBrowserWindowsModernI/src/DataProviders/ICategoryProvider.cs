/*
 * Stores category text per host name, looks it up (the result may be null) and clears entries
 * older than a given number of days.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders
{
    internal interface ICategoryProvider
    {
        long AddCategories(string hostName, string categories);

        void ClearExpiredCategories(double days);

        string? GetCategories(string hostName);
    }
}
