/*
 * Token holding a literal's raw text together with whether it is a string or a number.
 */
using System;

namespace Dratavo.ExpressionFilters.Implementation.Filter.Core.Tokens
{
    internal sealed class Literal : FilterToken
    {
        public Literal(string value, LiteralType type) : base(FilterTokenType.Literal)
        {
            // The type must be a defined, known kind, and Value may be empty but not null.
            if (type == LiteralType.Unknown || !Enum.IsDefined(typeof(LiteralType), type))
            {
                throw new ArgumentException($"Literal type {type} is unsupported.", nameof(type));
            }

            Value = value ?? throw new ArgumentNullException(nameof(value));
            Type = type;
        }

        public string Value { get; }

        public LiteralType Type { get; }
    }
}
