/*
 * Marks properties that SecureContractSerializer prints as hidden instead of their values.
 */
using System;

namespace Dratavo.WcfHelpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SecureAttribute : Attribute
    {
        public SecureAttribute() { }
    }
}
