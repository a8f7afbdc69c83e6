/*
 * Positional record pairing a count with a runtime Type and an optional decimal-point value.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dratavo.XTSocket.Transform.Models;

namespace Dratavo.XTSocket.Transform.Schema
{
    /// <summary>
    /// DecimalPoint stays null when the caller leaves it out.
    /// </summary>
    public record DataTypeInfo(int Count, Type DataType, int? DecimalPoint = null);
}
