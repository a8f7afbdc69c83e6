/*
 * Converts literal tokens into typed values: numeric literals into integer and float primitives,
 * and string literals into strings, hex-encoded binary blobs, versions, timestamps or memory sizes
 * in bytes. Each public method first checks the literal is non-null and of the expected literal
 * kind, then parses, throwing a FilterException instead of returning a default. Date and memory
 * strings may also be written as macros, whose argument text between the first opening and the
 * last closing parenthesis is pulled out by ExtractMacro. Memory amounts are scaled by binary
 * multiples in ResolveMemory.
 */
using System;
using System.Globalization;
using System.Linq;
using Dratavo.ExpressionFilters.Core.Binary;
using Dratavo.ExpressionFilters.Core.Timestamp;
using Dratavo.ExpressionFilters.Exception;
using Dratavo.ExpressionFilters.Filter.Symbols;
using Dratavo.ExpressionFilters.Implementation.Filter.Core.Tokens;

#pragma warning disable CA1806

namespace Dratavo.ExpressionFilters.Implementation.Filter.Parser.Type
{
    internal sealed class TypeConverter : ITypeConverter
    {
        private const char MacroOpen = '(';
        private const char MacroCLose = ')';
        private const char MacroArgumentSplit = ',';
        private const string DateAddMacro = "DATEADD";
        private const string TodayMacro = "%today%";
        /// <summary>
        /// A whitespace-separated memory literal must be exactly a number and a unit, as in '2 MB'.
        /// </summary>
        private const int MemoryTypeExpectedTokenCount = 2;
        /// <summary>
        /// Binary multiples: 2^10, 2^20, 2^30 and 2^40 bytes.
        /// </summary>
        private const long Kilobyte = 1024L;
        private const long Megabyte = 1048576L;
        private const long Gigabyte = 1073741824L;
        private const long Terabyte = 1099511627776L;

        /// <summary>
        /// Numeric literals hold the lexer's cleaned text, which may include a decimal point or
        /// exponent; integer-style parsing such as this rejects those, so '1.0' can't become a
        /// byte, and values outside 0 to 255 fail as well.
        /// </summary>
        public byte ConvertByteLiteral(Literal literal)
        {
            if (literal == null)
            {
                throw new ArgumentNullException(nameof(literal));
            }

            if (literal.Type != LiteralType.Numeric)
            {
                throw new FilterException($"Literal type : '{literal.Type}' can not be converted to byte primitive.");
            }

            if (!byte.TryParse(literal.Value, out var result))
            {
                throw new FilterException($"Literal value : '{literal.Value}' can not be converted to byte primitive.");
            }

            return result;
        }

        public short ConvertShortLiteral(Literal literal)
        {
            if (literal == null)
            {
                throw new ArgumentNullException(nameof(literal));
            }

            if (literal.Type != LiteralType.Numeric)
            {
                throw new FilterException($"Literal type : '{literal.Type}' can not be converted to short primitive.");
            }

            if (!short.TryParse(literal.Value, out var result))
            {
                throw new FilterException($"Literal value : '{literal.Value}' can not be converted to short primitive.");
            }

            return result;
        }

        /// <summary>
        /// Same pattern as the byte conversion, with the int range; '3000000000' fails here but
        /// succeeds in ConvertLongLiteral.
        /// </summary>
        public int ConvertIntegerLiteral(Literal literal)
        {
            if (literal == null)
            {
                throw new ArgumentNullException(nameof(literal));
            }

            if (literal.Type != LiteralType.Numeric)
            {
                throw new FilterException($"Literal type : '{literal.Type}' can not be converted to integer primitive.");
            }

            if (!int.TryParse(literal.Value, out var result))
            {
                throw new FilterException($"Literal value : '{literal.Value}' can not be converted to integer primitive.");
            }

            return result;
        }

        public long ConvertLongLiteral(Literal literal)
        {
            if (literal == null)
            {
                throw new ArgumentNullException(nameof(literal));
            }

            if (literal.Type != LiteralType.Numeric)
            {
                throw new FilterException($"Literal type : '{literal.Type}' can not be converted to long primitive.");
            }

            if (!long.TryParse(literal.Value, out var result))
            {
                throw new FilterException($"Literal value : '{literal.Value}' can not be converted to long primitive.");
            }

            return result;
        }

        /// <summary>
        /// Unlike the integer conversions, this accepts a decimal point, exponent and thousands
        /// separators, e.g. '1.5E3' gives 1500.
        /// </summary>
        public float ConvertFloatLiteral(Literal literal)
        {
            if (literal == null)
            {
                throw new ArgumentNullException(nameof(literal));
            }

            if (literal.Type != LiteralType.Numeric)
            {
                throw new FilterException($"Literal type : '{literal.Type}' can not be converted to float primitive.");
            }

            // Uses the invariant culture, so the decimal separator does not depend on the machine,
            // matching the lexer's invariant check.
            if (!float.TryParse(literal.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var result))
            {
                throw new FilterException($"Literal value : '{literal.Value}' can not be converted to long primitive.");
            }

            return result;
        }

        /// <summary>
        /// Returns the text as the lexer left it, with terminators stripped and the escaped-quote
        /// pattern already replaced.
        /// </summary>
        public string ConvertStringLiteral(Literal literal)
        {
            if (literal == null)
            {
                throw new ArgumentNullException(nameof(literal));
            }

            if (literal.Type != LiteralType.String)
            {
                throw new FilterException($"Literal type : '{literal.Type}' can not be converted to string primitive.");
            }

            return literal.Value;
        }

        public BinaryBlob ConvertBinaryLiteral(Literal literal)
        {
            if (literal == null)
            {
                throw new ArgumentNullException(nameof(literal));
            }

            if (literal.Type != LiteralType.String)
            {
                throw new FilterException($"Literal type : '{literal.Type}' can not be converted to binary primitive.");
            }

            // Each byte is two hex digits, so the text must be non-empty and of even length; e.g.
            // '0aff' gives two bytes, 0x0A and 0xFF.
            if (string.IsNullOrWhiteSpace(literal.Value))
            {
                throw new FilterException("Filter literal must have a value specified for binary conversion.");
            }

            if (literal.Value.Length % 2 != 0)
            {
                throw new FilterException("Filter literal must not have a truncated hex encoded value.");
            }

            var value = new byte[literal.Value.Length / 2];
            for (var index = 0; index < value.Length; index++)
            {
                // Reads the pair at offset index*2 straight from the string as a span; a pair that
                // isn't valid hex aborts the whole conversion.
                if (!byte.TryParse(literal.Value.AsSpan(index * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                {
                    throw new FilterException($"Filter literal '{literal.Value}' can not be converted to a binary blob.");
                }

                value[index] = b;
            }

            return new BinaryBlob(value);
        }

        /// <summary>
        /// Parsing rules for each VersionTypes value live in Version.TryParse; this method only
        /// adds the kind check and the error.
        /// </summary>
        public ExpressionFilters.Core.Version.Version ConvertVersionLiteral(Literal literal, ExpressionFilters.Filter.Symbols.Symbol.VersionTypes versionTypes)
        {
            if (literal == null)
            {
                throw new ArgumentNullException(nameof(literal));
            }

            if (literal.Type != LiteralType.String)
            {
                throw new FilterException($"Literal type : '{literal.Type}' can not be converted to version primitive.");
            }

            if (!ExpressionFilters.Core.Version.Version.TryParse(literal.Value, versionTypes, out var version))
            {
                throw new FilterException($"Literal value : '{literal.Value}' can not be converted to version primitive.");
            }

            return version;
        }

        public Timestamp ConvertDateTimeLiteral(Literal literal)
        {
            if (literal == null)
            {
                throw new ArgumentNullException(nameof(literal));
            }

            if (literal.Type != LiteralType.String)
            {
                throw new FilterException($"Literal type : '{literal.Type}' can not be converted to datetime primitive.");
            }

            // A plain date-time string is tried first, parsed with the invariant culture and
            // adjusted to UTC; only if that fails are the macro forms considered.
            if (DateTime.TryParse(literal.Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var dateTime))
            {
                return new Timestamp(dateTime);
            }

            var input = literal.Value.Trim();
            // For DATEADD the text between the first '(' and last ')' is split on commas and each
            // part trimmed, e.g. 'DATEADD(x, 5)' becomes the arguments x and 5; the arguments
            // aren't validated here.
            if (input.StartsWith(DateAddMacro, StringComparison.OrdinalIgnoreCase))
            {
                var macro = ExtractMacro(MacroOpen, MacroCLose, input);
                // Missing or misordered parentheses skip the return and fall through to the final
                // exception.
                if (macro.Item1)
                {
                    return new Timestamp(DateAddMacro, macro.Item2
                        .Split(MacroArgumentSplit)
                        .Select(s => s.Trim())
                        .ToArray());
                }
            }
            else if (TodayMacro.Equals(input, StringComparison.OrdinalIgnoreCase))
            {
                // %today% must match the whole trimmed text, ignoring case, and carries no
                // arguments.
                return new Timestamp(TodayMacro, null);
            }

            throw new FilterException($"Literal value : '{literal.Value}' can not be converted to a DateTime primitive.");
        }

        public long ConvertMemoryLiteral(Literal literal)
        {
            if (literal == null)
            {
                throw new ArgumentNullException(nameof(literal));
            }

            if (literal.Type != LiteralType.String)
            {
                throw new FilterException($"Literal type : '{literal.Type}' can not be converted to memory primitive.");
            }

            // Two forms are accepted: a unit prefix with the amount in parentheses, such as
            // 'KB(1.5)' giving 1536, or amount and unit split by whitespace, such as '2 MB'.
            var input = literal.Value.Trim();
            if (input.StartsWith("B", StringComparison.OrdinalIgnoreCase))
            {
                var macro = ExtractMacro(MacroOpen, MacroCLose, input);
                // The macro forms pass the unit as an upper-case constant, so 'kb(1)' works even
                // though ResolveMemory matches units case-sensitively.
                if (macro.Item1)
                {
                    return ResolveMemory(macro.Item2, "B");
                }
            }
            else if (input.StartsWith("KB", StringComparison.OrdinalIgnoreCase))
            {
                var macro = ExtractMacro(MacroOpen, MacroCLose, input);
                if (macro.Item1)
                {
                    return ResolveMemory(macro.Item2, "KB");
                }
            }
            else if (input.StartsWith("MB", StringComparison.OrdinalIgnoreCase))
            {
                var macro = ExtractMacro(MacroOpen, MacroCLose, input);
                if (macro.Item1)
                {
                    return ResolveMemory(macro.Item2, "MB");
                }
            }
            else if (input.StartsWith("GB", StringComparison.OrdinalIgnoreCase))
            {
                var macro = ExtractMacro(MacroOpen, MacroCLose, input);
                if (macro.Item1)
                {
                    return ResolveMemory(macro.Item2, "GB");
                }
            }
            else if (input.StartsWith("TB", StringComparison.OrdinalIgnoreCase))
            {
                var macro = ExtractMacro(MacroOpen, MacroCLose, input);
                if (macro.Item1)
                {
                    return ResolveMemory(macro.Item2, "TB");
                }
            }
            else
            {
                // A null separator array splits on any whitespace, and empty entries from repeated
                // spaces are dropped; the unit is passed as typed, so '2 mb' fails in
                // ResolveMemory while '2 MB' gives 2 * 1048576 = 2097152.
                var tokens = literal.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length != MemoryTypeExpectedTokenCount)
                {
                    throw new FilterException($"Memory literal '{literal.Value}' is in invalid format.");
                }

                return ResolveMemory(tokens[0], tokens[1]);
            }

            // Reached when a unit prefix matched but ExtractMacro found no valid parentheses, e.g.
            // 'KB 5'.
            throw new FilterException($"Memory literal '{literal.Value}' is in invalid format.");
        }

        /// <summary>
        /// Parses the amount as a decimal so fractional sizes work, scales it by the unit and
        /// truncates to long; e.g. ('1.5', 'KB') gives 1536 and ('1.5', 'B') gives 1.
        /// </summary>
        private static long ResolveMemory(string value, string size)
        {
            // This parse uses the invariant culture, so the decimal separator does not depend on
            // the machine.
            if (!decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var result))
            {
                throw new FilterException($"Memory literal size '{value}' is in invalid format.");
            }

            // Negative amounts are refused; zero is allowed.
            if (result < 0)
            {
                throw new FilterException("Memory size must be positive.");
            }

            switch (size)
            {
                case "KB":
                    result *= Kilobyte;
                    break;
                case "MB":
                    result *= Megabyte;
                    break;
                case "GB":
                    result *= Gigabyte;
                    break;
                case "TB":
                    result *= Terabyte;
                    break;
                case "B":
                    break;
                default:
                    throw new FilterException($"Memory scale qualifier '{size}' is unsupported.");
            }

            // The scaling is done in decimal, so a result past the long range can be detected here
            // before the cast.
            if (result > long.MaxValue)
            {
                throw new FilterException($"Memory size '{result}' is out of range.");
            }

            return (long)result;
        }

        /// <summary>
        /// Returns whether a start character appears before the last end character, and the text
        /// between them; e.g. 'KB(12)' gives (true, '12'), 'KB()' gives (true, '') which
        /// ResolveMemory then rejects, and 'KB)(' gives false.
        /// </summary>
        private static (bool, string) ExtractMacro(char start, char end, string origin)
        {
            var indexOf = origin.IndexOf(start, StringComparison.InvariantCulture);
            var lastIndexOf = origin.LastIndexOf(end);
            if (indexOf == -1 || lastIndexOf == -1 || indexOf >= lastIndexOf)
            {
                return (false, null);
            }

            return (true, origin.Substring(indexOf + 1, lastIndexOf - indexOf - 1));
        }
    }
}
