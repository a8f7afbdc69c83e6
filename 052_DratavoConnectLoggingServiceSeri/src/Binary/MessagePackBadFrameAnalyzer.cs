/*
 * Diagnoses a MessagePack frame that failed to deserialize as SerializableLogEntry. Analyze reads
 * the root array header and walks the elements, comparing each token's kind with the member type
 * mapped to that index through integer Key attributes, and stops at the first mismatch. The index
 * map is built once by reflection when the type initializes. Analyze never throws: any read
 * failure gives a result with length -1 that keeps only the head and tail hex dumps.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Reflection;
using MessagePack;
using Dratavo.Connect.LoggingService.Models;

namespace Dratavo.Connect.LoggingService.Serialization.Binary
{
    public class MessagePackBadFrameAnalyzer
    {
        /// <summary>
        /// ArrayLength is -1 when the root is not an array or reading failed. A null
        /// FirstMismatchedIndex with a real length means no checked element mismatched. HeadHex and
        /// TailHex hold up to 24 dash-separated hex bytes each.
        /// </summary>
        public record CorruptFrame(
            int ArrayLength,
            int? FirstMismatchedIndex,
            string ExpectedAtIndex,
            MessagePackType? ActualToken,
            byte? ActualCode,
            string HeadHex,
            string TailHex);

        /// <summary>
        /// Only public instance properties and fields with integer keys are mapped, so indices
        /// without such a member are never checked.
        /// </summary>
        private static readonly Dictionary<int, System.Type> _expectedByIndex = BuildExpectedIndexTypeMap<SerializableLogEntry>();

        public static CorruptFrame Analyze(ReadOnlySequence<byte> seq)
        {
            try
            {
                var reader = new MessagePackReader(seq);

                // The dumps are taken before any element is read, so every non-throwing result
                // carries them; for frames under 48 bytes head and tail overlap.
                var headHex = Hex(seq, takeFromStart: true, bytes: 24);
                var tailHex = Hex(seq, takeFromStart: false, bytes: 24);

                // With a non-array root, no element is inspected and the token kind and raw code
                // at offset zero are reported.
                if (reader.NextMessagePackType != MessagePackType.Array)
                {
                    return new CorruptFrame(
                        ArrayLength: -1,
                        FirstMismatchedIndex: null,
                        ExpectedAtIndex: null,
                        ActualToken: reader.NextMessagePackType,
                        ActualCode: reader.NextCode,
                        HeadHex: headHex,
                        TailHex: tailHex);
                }

                var len = reader.ReadArrayHeader();
                int? mismatchIndex = null;
                string expected = null;
                MessagePackType? actual = null;
                byte? actualCode = null;

                for (var i = 0; i < len; i++)
                {
                    var token = reader.NextMessagePackType;
                    var code = reader.NextCode;

                    if (_expectedByIndex.TryGetValue(i, out var exp))
                    {
                        if (!IsCompatible(token, exp))
                        {
                            mismatchIndex = i;
                            expected = PrettyType(exp);
                            actual = token;
                            actualCode = code;
                            break;
                        }
                    }

                    // Skip moves past the whole element, including nested arrays or maps, so the
                    // next iteration reads the following top-level element rather than the same
                    // token again.
                    reader.Skip();
                }

                return new CorruptFrame(
                    ArrayLength: len,
                    FirstMismatchedIndex: mismatchIndex,
                    ExpectedAtIndex: expected,
                    ActualToken: actual,
                    ActualCode: actualCode,
                    HeadHex: headHex,
                    TailHex: tailHex);
            }
            catch
            {
                // Reached, for example, when the header promises 20 elements but the bytes end
                // after 5 and Skip throws; any mismatch found so far is lost because it lived
                // inside the try.
                return new CorruptFrame(
                    ArrayLength: -1,
                    FirstMismatchedIndex: null,
                    ExpectedAtIndex: null,
                    ActualToken: null,
                    ActualCode: null,
                    HeadHex: Hex(seq, takeFromStart: true, bytes: 24),
                    TailHex: Hex(seq, takeFromStart: false, bytes: 24));
            }
        }

        static string Hex(ReadOnlySequence<byte> seq, bool takeFromStart, int bytes)
        {
            // Copies the whole sequence each call; for a 10-byte frame and bytes = 24, take is 10
            // and head and tail show the same ten bytes.
            var buf = seq.ToArray();
            if (buf.Length == 0)
            {
                return "";
            }

            var take = Math.Min(bytes, buf.Length);
            return takeFromStart
                ? BitConverter.ToString(buf, 0, take)
                : BitConverter.ToString(buf, buf.Length - take, take);
        }

        /// <summary>
        /// Members without a Key attribute or with a string key are skipped, as are keyed members
        /// that are neither property nor field; a repeated index keeps the last member seen.
        /// </summary>
        static Dictionary<int, System.Type> BuildExpectedIndexTypeMap<T>()
        {
            var map = new Dictionary<int, System.Type>();
            foreach (var m in typeof(T).GetMembers(BindingFlags.Instance | BindingFlags.Public))
            {
                var key = m.GetCustomAttribute<KeyAttribute>();
                if (key is null)
                {
                    continue;
                }

                if (key.IntKey.HasValue)
                {
                    var idx = key.IntKey.Value;
                    var t = m is PropertyInfo pi ? pi.PropertyType :
                            m is FieldInfo fi ? fi.FieldType : null;
                    if (t != null)
                    {
                        map[idx] = t;
                    }
                }
            }
            return map;
        }

        /// <summary>
        /// Only string and integer member types are checked, and each also accepts Nil, even for a
        /// non-nullable int. Every other type, such as DateTime, always counts as compatible, so
        /// mismatches there are not reported.
        /// </summary>
        static bool IsCompatible(MessagePackType token, System.Type expectedType)
        {
            var underlying = Nullable.GetUnderlyingType(expectedType) ?? expectedType;

            if (underlying == typeof(string))
            {
                return token == MessagePackType.String || token == MessagePackType.Nil;
            }
            if (underlying == typeof(int) || underlying == typeof(long) || underlying == typeof(short) ||
                underlying == typeof(byte) || underlying == typeof(uint) || underlying == typeof(ulong) ||
                underlying == typeof(sbyte))
            {
                return token == MessagePackType.Integer || token == MessagePackType.Nil;
            }

            return true;
        }

        /// <summary>
        /// For example, int? gives "Int32?" and string gives "String".
        /// </summary>
        static string PrettyType(System.Type t)
        {
            var u = Nullable.GetUnderlyingType(t) ?? t;
            return u.Name + (Nullable.GetUnderlyingType(t) != null ? "?" : "");
        }
    }
}
