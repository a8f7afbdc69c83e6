using System.Linq;

namespace Dratavo.Connect.Common;

public static class PaginationUtilities
{
    public static IOrderedEnumerable<T> OrderByProperty<T>(this List<T> itemsToOrder, string sort, string dir)
    {
        System.Reflection.PropertyInfo[] properties = typeof(T).GetProperties();

        // Use case-insensitive comparison to find the property
        System.Reflection.PropertyInfo sortProperty = properties.FirstOrDefault(p => string.Equals(p.Name, sort, StringComparison.CurrentCultureIgnoreCase));

        // Check if the property exists
        if (sortProperty == null)
        {
            throw new ArgumentException("Invalid property name: " + sort);
        }

        // Only the exact lowercase "desc" sorts descending; any other value, including null or
        // "DESC", sorts ascending.
        if (dir == "desc")
        {
            // Values are compared with the default comparer as objects, so the property type must
            // be comparable or sorting throws when it runs.
            return itemsToOrder.OrderByDescending(u => sortProperty.GetValue(u));
        }
        else
        {
            return itemsToOrder.OrderBy(u => sortProperty.GetValue(u));
        }
    }
}
