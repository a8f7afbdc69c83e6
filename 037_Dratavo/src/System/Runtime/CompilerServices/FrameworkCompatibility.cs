/// Support for .Net 4.5+ Frameworks through .Net Standard 2.0.
#pragma warning disable CS1591

namespace System.Runtime.CompilerServices
{
    using System;

    [AttributeUsage(
    AttributeTargets.Class |
    AttributeTargets.Event |
    AttributeTargets.Field |
    AttributeTargets.Parameter |
    AttributeTargets.Property |
    AttributeTargets.ReturnValue |
    AttributeTargets.GenericParameter,
    AllowMultiple = false,
    Inherited = false
  )]
    internal sealed partial class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte flag)
        {
            // The single-byte constructor wraps its flag in a one-element array, so readers of
            // NullableFlags always get an array, whichever constructor was used.
            NullableFlags = new byte[] { flag };
        }

        public NullableAttribute(byte[] flags)
        {
            // The caller's array is kept by reference, not copied, so later changes to it show
            // through this field.
            NullableFlags = flags;
        }
    }

    [AttributeUsage(
    AttributeTargets.Class |
    AttributeTargets.Method |
    AttributeTargets.Interface |
    AttributeTargets.Delegate |
    AttributeTargets.Struct,
    AllowMultiple = false,
    Inherited = false)]
    internal sealed partial class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// One flag for the whole marked type, method or delegate, with no per-member array.
        /// </summary>
        public readonly byte Flag;

        public NullableContextAttribute(byte flag)
        {
            Flag = flag;
        }
    }
}

namespace Microsoft.CodeAnalysis
{
    using System;

    /// <summary>
    /// Declared here with no members, as the two attributes above are.
    /// </summary>
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
#pragma warning restore CS1591
