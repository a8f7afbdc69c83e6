using System.Net.Http;

namespace Dratavo.SurfBrowser.WindowsModern.Abstractions
{
    /// <summary>
    /// Creates the HttpClient instances of the services; the caller owns and disposes each.
    /// </summary>
    public interface IHttpClientFactory
    {
        HttpClient CreateClientForCategoryService();

        HttpClient Create(string baseAddress);
    }
}
