/*
 * Data type codes that reuse ReturnType's numbers: STRING 24, INTEGER 23, FLOAT1–FLOAT4 30–33.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dratavo.XTSocket.Transform.Models
{
    public enum DataType
    {
        STRING = 24,
        INTEGER = 23,
        FLOAT1 = 30,
        FLOAT2 = 31,
        FLOAT3 = 32,
        FLOAT4 = 33
    }
}
