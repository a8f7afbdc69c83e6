using System;

namespace Dratavo.CloudLink.Common.Trace
{
    /// <inheritdoc />
    public sealed class AppTracerSupplier : IAppTracerSupplier
    {
        private readonly Func<string, IAppTracer> _supplier;

        /// <summary>
        /// Instantiates a new enterprise logging supplier.
        /// </summary>
        /// <param name="supplier">A function that returns a tracer instance for a given stream.</param>
        public AppTracerSupplier(Func<string, IAppTracer> supplier)
        {
            _supplier = Validate.NotNull(supplier, nameof(supplier));
        }

        /// <summary>
        /// Returns a stream-specific tracer.
        /// </summary>
        /// <param name="stream">A stream name.</param>
        /// <returns>An enterprise tracer instance.</returns>
        public IAppTracer Get(string stream)
        {
            // Blank stream names are rejected here before the supplied function runs, so
            // implementations never receive one.
            return _supplier(Validate.NotNullOrWhiteSpace(stream, nameof(stream)));
        }
    }
}
