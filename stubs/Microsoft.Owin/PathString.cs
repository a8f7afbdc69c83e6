// Stands in for Microsoft.Owin.PathString of the Microsoft.Owin package: a request path such as "/token".
namespace Microsoft.Owin
{
    using System;

    public struct PathString
    {
        public PathString(string value)
        {
            if (!string.IsNullOrEmpty(value) && value[0] != '/')
            {
                throw new ArgumentException("The path must start with '/'.", nameof(value));
            }

            Value = value;
        }

        public string Value { get; }

        public bool HasValue => !string.IsNullOrEmpty(Value);

        public override string ToString() => Value ?? string.Empty;

        /// <summary>
        /// Lets a path stand where a string is taken (comparisons, concatenation).
        /// </summary>
        public static implicit operator string(PathString path) => path.ToString();
    }
}
