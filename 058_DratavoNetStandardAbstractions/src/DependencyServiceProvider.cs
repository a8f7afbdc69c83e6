/*
 * Type-to-object resolver delegate that GetService wraps with a typed cast.
 */
namespace Dratavo.NetStandard.Abstractions
{
    using System;

    public delegate object DependencyServiceProvider(Type type);
}
