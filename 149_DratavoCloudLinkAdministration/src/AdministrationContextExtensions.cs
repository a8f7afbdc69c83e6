/*
 * Extension methods that fetch services from an IAdministrationContext by type. Every lookup goes
 * through the private Get helper, which throws ArgumentNullException for a null context. The
 * tracer accessors ask the registered IAppTracerSupplier for a named stream, and "Audit" and
 * "Error" are the same strings AdministrationTraceSupplier matches on.
 */
using System;
using Dratavo.CloudLink.Common.Config;
using Dratavo.CloudLink.Common.Trace;

namespace Dratavo.CloudLink.Administration
{
    public static class AdministrationContextExtensions
    {
        public static IAdministrationFacade GetAdministrationFacade(this IAdministrationContext context)
        {
            return context.Get<IAdministrationFacade>();
        }

        public static IAppConfigReader GetAppConfig(this IAdministrationContext context)
        {
            return context.Get<IAppConfigReader>();
        }

        public static string GetCloudLinkConfigFilePath(this IAdministrationContext context)
        {
            return context.Get<IConfigurationSupplier>().GetCloudLinkConfigFilePath();
        }

        public static IAppTracer GetErrorTracer(this IAdministrationContext context)
        {
            return context.GetTracer("Error");
        }

        public static IAppTracer GetAuditTracer(this IAdministrationContext context)
        {
            return context.GetTracer("Audit");
        }

        private static IAppTracer GetTracer(this IAdministrationContext context, string stream)
        {
            // Blank names are rejected here, so these extensions never reach the supplier's
            // null-stream fallback.
            if (string.IsNullOrWhiteSpace(stream))
            {
                throw new ArgumentException("stream");
            }

            return context.Get<IAppTracerSupplier>().Get(stream);
        }

        private static T Get<T>(this IAdministrationContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            return context.GetInstance<T>();
        }
    }
}
