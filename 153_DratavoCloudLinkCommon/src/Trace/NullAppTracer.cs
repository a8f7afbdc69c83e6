namespace Dratavo.CloudLink.Common.Trace
{
    /// <summary>
    /// Represents a tracing component that ignores debugging and tracing information.
    /// </summary>
    public sealed class NullAppTracer : IAppTracer
    {
        public void Error(string message) { }

        public void Warning(string message) { }

        public void Info(string message) { }

        public void Verbose(string message) { }
    }
}
