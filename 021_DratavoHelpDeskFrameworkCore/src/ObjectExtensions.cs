namespace Dratavo.HelpDesk.Framework.Core
{
    using System.Linq;
    using System.Reflection;

    public static class ObjectExtensions
    {
        /// <summary>
        /// A new <typeparamref name="TTarget"/> with the values of the source's public properties of the same name
        /// and type (references are shared, not copied).
        /// </summary>
        public static TTarget ShallowCopy<TSource, TTarget>(this TSource source) where TTarget : new()
        {
            if (source == null)
            {
                return default(TTarget);
            }

            var target = new TTarget();
            foreach (var property in typeof(TTarget).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(property => property.CanWrite))
            {
                var sourceProperty = typeof(TSource).GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance);
                if (sourceProperty != null && sourceProperty.CanRead && property.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                {
                    property.SetValue(target, sourceProperty.GetValue(source, null), null);
                }
            }

            return target;
        }
    }
}
