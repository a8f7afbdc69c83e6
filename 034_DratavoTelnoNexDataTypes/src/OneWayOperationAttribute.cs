/*
 * Marker attribute for methods only; it has no members or behavior.
 */
using System;

namespace Dratavo.TelnoNex.DataTypes
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class OneWayOperationAttribute : Attribute
    {
    }
}
