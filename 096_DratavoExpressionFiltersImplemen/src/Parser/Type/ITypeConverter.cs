/*
 * Declares conversions from a Literal token to each value type a filter compares against: integers
 * of four widths, float, string, binary blob, version, timestamp and memory size. The memory
 * conversion returns a long.
 */
using Dratavo.ExpressionFilters.Core.Binary;
using Dratavo.ExpressionFilters.Core.Timestamp;
using Dratavo.ExpressionFilters.Filter.Symbols;
using Dratavo.ExpressionFilters.Implementation.Filter.Core.Tokens;
using Version = Dratavo.ExpressionFilters.Core.Version.Version;

namespace Dratavo.ExpressionFilters.Implementation.Filter.Parser.Type
{
    internal interface ITypeConverter
    {
        byte ConvertByteLiteral(Literal literal);

        short ConvertShortLiteral(Literal literal);

        int ConvertIntegerLiteral(Literal literal);

        long ConvertLongLiteral(Literal literal);

        float ConvertFloatLiteral(Literal literal);

        string ConvertStringLiteral(Literal literal);

        BinaryBlob ConvertBinaryLiteral(Literal literal);

        /// <summary>
        /// Unlike the other conversions, this method also takes a VersionTypes value alongside the
        /// literal.
        /// </summary>
        Version ConvertVersionLiteral(Literal literal, ExpressionFilters.Filter.Symbols.Symbol.VersionTypes versionTypes);

        Timestamp ConvertDateTimeLiteral(Literal literal);

        long ConvertMemoryLiteral(Literal literal);
    }
}
