using System;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.XTSocket.Transform.Enums
{
    /// <summary>
    /// Defines the possible return types present in a schema of a service provider  
    /// </summary> 
    internal enum ReturnType
    {
        /// <summary>
        /// Primitive members borrow their values from PrimitiveReturnType, so both enums must
        /// change together.
        /// </summary>
        STRING =  PrimitiveReturnType.STRING,
        INTEGER = PrimitiveReturnType.INTEGER,
        /// <summary>
        /// The FLOAT values 30 to 33 match DataType, so changing them here breaks that match.
        /// </summary>
        FLOAT1  = 30,
        FLOAT2  = 31,
        FLOAT3  = 32,
        FLOAT4  = 33,
        LONG    = PrimitiveReturnType.LONG,
        BOOLEAN = PrimitiveReturnType.BOOLEAN,
        DOUBLE  = PrimitiveReturnType.DOUBLE,
        /// <summary>
        /// ARRAY, OBJECT and ANY take 4 to 6, which must not collide with the primitive values 1,
        /// 2, 3, 23 and 24.
        /// </summary>
        ARRAY   = 4,
        OBJECT  = 5,
        ANY     = 6
    }

    /// <summary>
    ///     Defines the explicitly typed values of <see cref="ReturnType"/>  
    ///     This enum must match its commonly known "primitive" values in <see cref="ReturnType"/>.
    /// </summary> 
    internal enum PrimitiveReturnType
    {
        /// <summary>
        /// These values also back ReturnType; STRING 24 and INTEGER 23 also match DataType.
        /// </summary>
        STRING  = 24, 
        INTEGER = 23, 
        LONG    = 1, 
        BOOLEAN = 2, 
        DOUBLE  = 3 
    }
}
