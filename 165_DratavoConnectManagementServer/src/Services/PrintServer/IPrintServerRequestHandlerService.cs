using Dratavo.PrintServer.Common.Definitions.Payload;

namespace Dratavo.Connect.ManagementServer.Services.PrintServer
{
    /// <summary>
    /// Answers the requests a print server sends; each request yields one or more results, each
    /// either a response payload or an error text.
    /// </summary>
    public interface IPrintServerRequestHandlerService
    {
        IAsyncEnumerable<HandlingResult<PrinterRegistryRefreshResponseMessagePayload>> OnPrinterRegistryRefreshRequest(PrinterRegistryRefreshRequestMessagePayload request);

        /// <summary>
        /// A response payload or, when the request could not be handled, the error text.
        /// </summary>
        public readonly struct HandlingResult<TResponse> where TResponse : class
        {
            private readonly TResponse result;
            private readonly string error;

            private HandlingResult(TResponse result, string error)
            {
                this.result = result;
                this.error = error;
            }

            public bool TryGetResult(out TResponse response, out string errorMessage)
            {
                response = result;
                errorMessage = error;
                return error == null;
            }

            public static implicit operator HandlingResult<TResponse>(TResponse result) => new(result, null);

            public static implicit operator HandlingResult<TResponse>(string error) => new(null, error ?? string.Empty);
        }
    }
}
