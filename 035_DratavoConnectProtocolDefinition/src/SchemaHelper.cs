namespace Dratavo.Connect.ProtocolDefinitions.Parser;

using System.Linq;
using System.Reflection;
using Serilog;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.SemanticEngine.Models.Data;

/// <summary>
/// Resolves a '/'-separated path inside a message: through its objects, then a segment or a data
/// point, then the members of a data point's struct type.
/// </summary>
public static class SchemaHelper
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    public static bool TryGetTargetPropertyType(string path, MessageCollection message, out PropertyType type)
        => TryGetTargetPropertyType(path, message, out type, out _);

    /// <summary>
    /// Walks the path one part at a time. For "a/b/c", with a an object, b a data point of struct
    /// type and c one of its members, the result is c's type. An array type is unwrapped only once,
    /// after the walk, so a path cannot continue inside an array's elements.
    /// </summary>
    public static bool TryGetTargetPropertyType(string path, MessageCollection message, out PropertyType type, out bool isArray)
    {
        type = default;
        isArray = false;
        IDataType dataType = null;
        // A null path yields no parts, so it ends in the error below.
        var splits = path?.Split(PropertyHelper.GetPropertyPathSeperator()) ?? [];
        for (var i = 0; i < splits.Length; i++)
        {
            var last = i == splits.Length - 1;
            if (dataType is IStructDataType structType)
                dataType = structType.Properties.FirstOrDefault(x => x.Name == splits[i]);
            else if (dataType != null)
                dataType = null;
            else if (!last && message.Objects.TryGetValue(splits[i], out var child))
            {
                message = child;
                continue;
            }
            else if (last && message.Segments.TryGetValue(splits[i], out var segment))
            {
                type = segment.type;
                isArray = segment.isArray;
                return true;
            }
            else if (message.Datapoints.TryGetValue(splits[i], out var dataPoint))
                dataType = dataPoint.DataType;

            // An unknown name, or any part after a non-struct type, stops the walk without a type.
            if (dataType == null)
                break;
        }

        if (dataType is IArrayDataType arrayType)
        {
            isArray = true;
            dataType = arrayType.DataType;
        }

        if (dataType is ISimpleDataType simpleType)
        {
            type = simpleType.PropertyType;
            isArray |= simpleType.IsArray;
            return true;
        }

        Log.Error("Path:{Path} does not lead to a simple field of message:{MessageId}", path, message.id);
        return false;
    }
}
