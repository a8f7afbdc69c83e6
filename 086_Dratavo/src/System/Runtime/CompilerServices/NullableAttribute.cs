/*
 * Internal attribute storing nullable annotation flags as a byte array on classes, members,
 * parameters, return values and generic parameters, once per target and not inherited.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class |
                    AttributeTargets.Property |
                    AttributeTargets.Field |
                    AttributeTargets.Event |
                    AttributeTargets.Parameter |
                    AttributeTargets.ReturnValue |
                    AttributeTargets.GenericParameter,
                    AllowMultiple = false,
                    Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Wraps the single byte in a one-element array, so NullableFlags is always an array.
        /// </summary>
        public NullableAttribute(byte x)
        {
            NullableFlags = new byte[] { x };
        }

        public NullableAttribute(byte[] x)
        {
            NullableFlags = x;
        }
    }
}
