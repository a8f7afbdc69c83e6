namespace Dratavo.HelpDesk.Framework.Client.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Which properties a controller's filters may name: with <see cref="SupportDerivedProperties"/> also those of
    /// the classes derived from the filtered model (e.g. the status of an e-mail activity when activities are filtered).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class FilterPropertiesAttribute : Attribute
    {
        public bool SupportDerivedProperties { get; set; }

        /// <summary>
        /// The model type and, where derived properties are supported, the types derived from it in its assembly.
        /// </summary>
        public IEnumerable<Type> GetFilterTypes(Type modelType)
        {
            if (modelType == null)
            {
                throw new ArgumentNullException(nameof(modelType));
            }

            return SupportDerivedProperties
                ? modelType.Assembly.GetTypes().Where(modelType.IsAssignableFrom)
                : new[] { modelType };
        }
    }
}
