/*
 * Decides whether newItem replaces oldItem and returns the item to store through replacingItem,
 * which NotNullWhen marks as non-null whenever the result is true.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Connect.Common
{
    public delegate bool ReplaceDelegate<T>(T oldItem, T newItem, [NotNullWhen(true)] out T replacingItem);
}
