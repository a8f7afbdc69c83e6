using System;

namespace Dratavo.Utilities
{
    /// <summary>
    /// Marks a property that holds a secret (a password), so it is treated as sensitive.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal sealed class SecureAttribute : Attribute
    {
    }
}
