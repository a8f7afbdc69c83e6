using Dratavo.Scim.Models.Schema;

namespace Dratavo.Scim.Models.Validation
{
    /// <summary>
    /// An Abstract class which defines the custom rules for the <see cref="Resource"/> types.
    /// </summary>
    /// <typeparam name="T">An object which inherits from <see cref="Resource"/>.</typeparam>
    public abstract class ResourceRuleSet<T> where T : Resource
    {
        /// <summary>
        /// Configure the rule for resource.
        /// </summary>
        /// <param name="t">An object which inherits from <see cref="Resource"/>.</param>
        public abstract void ConfigureRule(T t);
    }
}
