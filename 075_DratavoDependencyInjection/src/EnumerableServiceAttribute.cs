/*
 * Declares an attribute for interfaces and classes that carries three enum settings, each
 * defaulting to Unspecified when left out.
 */
using System;
using System.ComponentModel;

namespace Dratavo.DependencyInjection;

/// <summary>
/// At most one per type, and subclasses do not inherit it.
/// </summary>
[AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class EnumerableServiceAttribute : Attribute
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public MultipleRegistration MultipleRegistration
    {
        get;
        // Init-only, so it is set only as a named argument where the attribute is applied.
        init;
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public MultipleKeyedRegistration MultipleKeyedRegistration
    {
        get;
        init;
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public KeyedToEnumerable KeyedToEnumerable
    {
        get;
        init;
    }
}

[EditorBrowsable(EditorBrowsableState.Advanced)]
public enum MultipleRegistration
{
    /// <summary>
    /// First member, so it is zero and the default of an unset property.
    /// </summary>
    Unspecified,
    Allow,
    Disallow
}

[EditorBrowsable(EditorBrowsableState.Advanced)]
public enum MultipleKeyedRegistration
{
    Unspecified,
    Allow,
    Disallow
}

[EditorBrowsable(EditorBrowsableState.Advanced)]
public enum KeyedToEnumerable
{
    Unspecified,
    AutoRegister,
    Ignore
}
