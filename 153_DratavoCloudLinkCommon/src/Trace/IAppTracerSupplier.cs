namespace Dratavo.CloudLink.Common.Trace
{
    /// <summary>
    /// Describes a component that returns a stream-specific application tracer instance.
    /// </summary>
    public interface IAppTracerSupplier
    {
        /// <summary>
        /// Returns a stream-specific tracer.
        /// </summary>
        /// <param name="stream">A stream name.</param>
        /// <returns>An tracer instance.</returns>
        IAppTracer Get(string stream);
    }
}
