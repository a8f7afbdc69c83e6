/*
 * Supplies the administration context to every cmdlet through a replaceable provider delegate. By
 * default the delegate returns one lazily created context that the whole process shares. Which
 * context gets built depends on the environment type in force when it is first requested.
 */
using System;
using Dratavo.CloudLink.Administration;
using Dratavo.CloudLink.Common;

namespace Dratavo.CloudLink.PowerShell
{
    public static class CmdletEnvironment
    {
        private static Func<IAdministrationContext> _contextProvider = () => DefaultContext.Value;

        /// <summary>
        /// CreateContext reads this only when DefaultContext is first evaluated. A later
        /// SetEnvironmentType call does not change the context already cached.
        /// </summary>
        private static EnvironmentType _environmentType = EnvironmentType.Production;
        private static readonly Lazy<IAdministrationContext> DefaultContext = new Lazy<IAdministrationContext>(CreateContext);

        public static IAdministrationContext GetContext()
        {
            return _contextProvider();
        }

        internal static void SetEnvironmentType(EnvironmentType environmentType)
        {
            _environmentType = environmentType;
        }

        internal static void SetCmdletContextProvider(Func<IAdministrationContext> contextProvider)
        {
            // Replacing the provider bypasses DefaultContext entirely, including its cached value.
            _contextProvider = contextProvider ?? throw new ArgumentNullException(nameof(contextProvider));
        }

        private static IAdministrationContext CreateContext()
        {
            if (_environmentType == EnvironmentType.Tests)
            {
                // The Lazy caches this null, so in the Tests environment the default provider
                // keeps returning null.
                return null;
            }

            return AdministrationContextFactory.Create();
        }
    }
}
