/*
 * Holds a byte sequence plus a trim length in bits, which must be below eight, and gives it value
 * equality, hashing and ordering. The constructor stores null in place of an empty array, so Empty
 * and a blob built from new byte[0] compare and hash alike. Equality and the hash include
 * TrimLength, but CompareTo and the relational operators order by bytes alone and treat a null
 * blob as the smallest.
 */
using System;

namespace Dratavo.ExpressionFilters.Core.Binary;

public sealed class BinaryBlob : IEquatable<BinaryBlob>, IComparable<BinaryBlob>
{
    public static readonly BinaryBlob Empty = new();

    private const int FnvOffset = unchecked((int)2166136261);
    private const int FnvPrime = 16777619;

    private readonly byte[] _value;

    public BinaryBlob(byte[] value, byte trimLengthInBits = 0)
    {
        if (trimLengthInBits >= 8)
        {
            throw new ArgumentOutOfRangeException(nameof(trimLengthInBits), trimLengthInBits,
                "Trim length must be smaller then a byte.");
        }

        if (value != null && value.Length == 0 && trimLengthInBits > 0)
        {
            throw new ArgumentOutOfRangeException(nameof(trimLengthInBits), trimLengthInBits,
                "Trim length must not be specified with an empty binary.");
        }

        // Storing null here is what lets Length, Value and the hash treat an empty input the same
        // as Empty.
        _value = value is { Length: > 0 } ? value : null;
        TrimLength = trimLengthInBits;
    }

    private BinaryBlob() { }

    public ReadOnlySpan<byte> Value => _value;

    public int Length => _value?.Length ?? 0;

    public byte TrimLength { get; }

    public static bool operator ==(BinaryBlob left, BinaryBlob right) => Equals(left, right);

    public static bool operator !=(BinaryBlob left, BinaryBlob right) => !Equals(left, right);

    /// <summary>
    /// A null left is less than any non-null right, in line with CompareTo putting null first.
    /// </summary>
    public static bool operator <(BinaryBlob left, BinaryBlob right) =>
        left is not null ? left.CompareTo(right) < 0 : right is not null;

    public static bool operator <=(BinaryBlob left, BinaryBlob right) => left is null || left.CompareTo(right) <= 0;

    /// <summary>
    /// With a null left the lifted int? comparison yields false, so null is never greater.
    /// </summary>
    public static bool operator >(BinaryBlob left, BinaryBlob right) => left?.CompareTo(right) > 0;

    public static bool operator >=(BinaryBlob left, BinaryBlob right) =>
        left is not null ? left.CompareTo(right) >= 0 : right is null;

    public bool Equals(BinaryBlob other)
    {
        // TrimLength takes part in equality, as it does in the hash code, so two blobs differing
        // only in TrimLength are not equal.
        return other is not null && (ReferenceEquals(this, other) ||
            TrimLength == other.TrimLength && Value.SequenceEqual(other._value));
    }

    public int CompareTo(BinaryBlob other)
    {
        // Any blob sorts after null, which keeps the operators above consistent with each other.
        if (other == default)
        {
            return 1;
        }

        if (_value == other._value)
        {
            // If both are null or both are the same exact instance
            return 0;
        }

        if (_value is null)
        {
            return -1;
        }

        if (other._value is null)
        {
            return 1;
        }

        // Bytes compare as unsigned values, one index at a time. For example, {2} against {1,9}
        // returns positive at index 0. {1,2} against {1,2,0} runs out of the shorter array and
        // falls to the length check, returning negative.
        for (var i = 0; i < _value.Length && i < other._value.Length; i++)
        {
            var comparison = _value[i].CompareTo(other._value[i]);
            if (comparison != 0)
            {
                return comparison;
            }
        }

        return _value.Length.CompareTo(other._value.Length);
    }

    public override bool Equals(object obj) => ReferenceEquals(this, obj) || obj is BinaryBlob other && Equals(other);

    public override int GetHashCode()
    {
        if (_value is null || _value.Length == 0)
        {
            return 0;
        }

        // FNV-1a style: XOR in each byte, then multiply by the prime, with unchecked allowing
        // wraparound. TrimLength is mixed in last, so it feeds the hash just as it feeds Equals.
        unchecked
        {
            var hash = FnvOffset;
            foreach (var v in _value)
            {
                hash ^= v;
                hash *= FnvPrime;
            }

            hash ^= TrimLength;
            hash *= FnvPrime;
            return hash;
        }
    }
}
