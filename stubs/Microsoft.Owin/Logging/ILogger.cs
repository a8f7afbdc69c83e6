// Stands in for Microsoft.Owin.Logging.ILogger/ILoggerFactory of the Microsoft.Owin package, and the
// SetLoggerFactory/CreateLogger extensions of IAppBuilder.
namespace Microsoft.Owin.Logging
{
    using System;
    using System.Diagnostics;
    using global::Owin;

    public interface ILogger
    {
        bool WriteCore(TraceEventType eventType, int eventId, object state, Exception exception, Func<object, Exception, string> formatter);
    }

    public interface ILoggerFactory
    {
        ILogger Create(string name);
    }

    public static class AppBuilderLoggerExtensions
    {
        private const string LoggerFactoryKey = "server.LoggerFactory";

        public static void SetLoggerFactory(this IAppBuilder app, ILoggerFactory loggerFactory)
        {
            app.Properties[LoggerFactoryKey] = loggerFactory;
        }

        /// <summary>
        /// Null when no factory was set on the builder.
        /// </summary>
        public static ILogger CreateLogger(this IAppBuilder app, Type component)
        {
            object factory;
            return app.Properties.TryGetValue(LoggerFactoryKey, out factory) ? ((ILoggerFactory)factory).Create(component.FullName) : null;
        }
    }
}
