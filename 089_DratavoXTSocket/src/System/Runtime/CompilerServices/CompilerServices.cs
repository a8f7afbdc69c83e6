/*
 * Declares NullableAttribute and NullableContextAttribute in System.Runtime.CompilerServices, the
 * names the C# compiler reads for nullable reference annotations. Each is internal and sealed,
 * allowed once per target, and not inherited.
 */
namespace System.Runtime.CompilerServices;

[global::System.AttributeUsage(
    global::System.AttributeTargets.Class |
    global::System.AttributeTargets.Property |
    global::System.AttributeTargets.Field |
    global::System.AttributeTargets.Event |
    global::System.AttributeTargets.Parameter |
    global::System.AttributeTargets.ReturnValue |
    global::System.AttributeTargets.GenericParameter,
    AllowMultiple = false,
    Inherited = false)]
internal sealed partial class NullableAttribute : Attribute
{
    /// <summary>
    /// A single byte is wrapped in a one-element array, so NullableFlags has the same shape from
    /// either constructor.
    /// </summary>
    public NullableAttribute(byte b) => NullableFlags = new[] { b };
    public NullableAttribute(byte[] b) => NullableFlags = b;
}

[global::System.AttributeUsage(
    global::System.AttributeTargets.Class |
    global::System.AttributeTargets.Struct |
    global::System.AttributeTargets.Method |
    global::System.AttributeTargets.Interface |
    global::System.AttributeTargets.Delegate,
    AllowMultiple = false,
    Inherited = false)]
internal sealed partial class NullableContextAttribute : Attribute
{
    /// <summary>
    /// Flag holds the byte as given, with no range check.
    /// </summary>
    public NullableContextAttribute(byte b) => Flag = b;
}
