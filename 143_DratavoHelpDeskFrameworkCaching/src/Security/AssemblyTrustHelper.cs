namespace Dratavo.HelpDesk.Framework.Security.Helpers
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Which assemblies types may be created from when data received from another service names them.
    /// </summary>
    public static class AssemblyTrustHelper
    {
        /// <summary>
        /// The framework's core assemblies (mscorlib, System, System.*) and the product's own (Dratavo.*).
        /// </summary>
        public static bool IsTrustedAssembly(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            var name = assembly.GetName().Name;
            return name == "mscorlib"
                || name == "System"
                || name.StartsWith("System.", StringComparison.Ordinal)
                || name.StartsWith("Dratavo.", StringComparison.Ordinal);
        }
    }
}
