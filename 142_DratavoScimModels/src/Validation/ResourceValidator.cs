using Dratavo.Scim.Models.Schema;

namespace Dratavo.Scim.Models.Validation
{
    /// <summary>
    /// Abstract Validator for <see cref="Resource"/>.
    /// </summary>
    /// <typeparam name="TResource">An object which inherits from <see cref="Resource"/>.</typeparam>
    public abstract class ResourceValidator<TResource> where TResource : Resource
    {
        /// <summary>
        /// Validator abstract class.
        /// </summary>
        /// <param name="t">Object which inherits from <see cref="Resource"/>.</param>
        /// <returns>Returns true if validation succeed.</returns>
        public abstract bool Validate(TResource t);
    }
}
