using System.Web.Http.Dependencies;

namespace Dratavo.CloudLink.Services.Api.Utils
{
    /// <summary>
    /// Dependency scope extensions
    /// </summary>
    public static class DependencyScopeExtensions
    {
        /// <summary>
        /// Service resolver for specific type
        /// </summary>
        /// <typeparam name="T">service type</typeparam>
        /// <param name="resolver">dependency scope</param>
        /// <returns>service instance for particular type</returns>
        public static T GetService<T>(this IDependencyScope resolver)
        {
            // The cast throws if the scope hands back an object of another type. A null result for
            // a reference type comes back as null.
            return (T)resolver.GetService(typeof(T));
        }
    }
}
