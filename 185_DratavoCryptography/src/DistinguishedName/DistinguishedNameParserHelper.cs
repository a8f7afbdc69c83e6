using System.Collections.Generic;
using System.Text;

namespace Dratavo.Cryptography.DistinguishedName
{
    /// <summary>
    /// Splits a distinguished name string (RFC 4514, with the RFC 1779 ';' separator and quoted values) into its
    /// attribute type and value pairs.
    /// </summary>
    public static class DistinguishedNameParserHelper
    {
        /// <summary>
        /// RDNs are separated by ',' or ';' and multi-valued RDNs by '+'; each pair becomes one component, in string
        /// order. Values may be quoted or use '\' escapes ("\," or hex pairs such as "\C3\A9" for UTF-8 bytes);
        /// unescaped spaces around types and values are dropped.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="distinguishedName"/> is null.</exception>
        /// <exception cref="ArgumentException">A component has no '=' or an empty type, or a quote or escape is left open.</exception>
        public static IEnumerable<RdnComponent> GetRdnComponents(string distinguishedName)
        {
            if (distinguishedName == null)
            {
                throw new ArgumentNullException(nameof(distinguishedName));
            }

            var components = new List<RdnComponent>();
            var index = 0;
            while (index < distinguishedName.Length)
            {
                var equals = distinguishedName.IndexOf('=', index);
                if (equals < 0)
                {
                    if (string.IsNullOrWhiteSpace(distinguishedName.Substring(index)) && components.Count == 0)
                    {
                        break;
                    }

                    throw new ArgumentException($"Component '{distinguishedName.Substring(index)}' has no '='.", nameof(distinguishedName));
                }

                var type = distinguishedName.Substring(index, equals - index).Trim();
                if (type.Length == 0 || type.IndexOfAny(new[] { ',', ';', '+', '"', '\\' }) >= 0)
                {
                    throw new ArgumentException($"Invalid attribute type '{type}'.", nameof(distinguishedName));
                }

                index = equals + 1;
                components.Add(new RdnComponent(type, ReadValue(distinguishedName, ref index)));

                // ReadValue stops on a separator or at the end; a separator must be followed by another component.
                if (index < distinguishedName.Length && ++index == distinguishedName.Length)
                {
                    throw new ArgumentException("The distinguished name ends with a separator.", nameof(distinguishedName));
                }
            }

            return components;
        }

        private static string ReadValue(string dn, ref int index)
        {
            var value = new StringBuilder();
            var pendingBytes = new List<byte>();
            var significant = 0;
            var quoted = false;

            while (index < dn.Length && dn[index] == ' ')
            {
                index++;
            }

            for (; index < dn.Length; index++)
            {
                var c = dn[index];
                if (c == '\\')
                {
                    if (index + 1 >= dn.Length)
                    {
                        throw new ArgumentException("The distinguished name ends with an open escape.", "distinguishedName");
                    }

                    // A hex pair is one byte of a UTF-8 sequence; any other escaped character stands for itself.
                    if (index + 2 < dn.Length && Uri.IsHexDigit(dn[index + 1]) && Uri.IsHexDigit(dn[index + 2]))
                    {
                        pendingBytes.Add(Convert.ToByte(dn.Substring(index + 1, 2), 16));
                        index += 2;
                        continue;
                    }

                    FlushBytes(value, pendingBytes);
                    value.Append(dn[++index]);
                    significant = value.Length;
                    continue;
                }

                if (FlushBytes(value, pendingBytes))
                {
                    significant = value.Length;
                }

                if (c == '"')
                {
                    quoted = !quoted;
                    continue;
                }

                if (!quoted && (c == ',' || c == ';' || c == '+'))
                {
                    break;
                }

                value.Append(c);
                if (quoted || c != ' ')
                {
                    significant = value.Length;
                }
            }

            if (quoted)
            {
                throw new ArgumentException("The distinguished name has an unclosed quote.", "distinguishedName");
            }

            if (FlushBytes(value, pendingBytes))
            {
                significant = value.Length;
            }

            // Unescaped, unquoted trailing spaces are not part of the value.
            return value.ToString(0, significant);
        }

        private static bool FlushBytes(StringBuilder value, List<byte> pendingBytes)
        {
            if (pendingBytes.Count == 0)
            {
                return false;
            }

            value.Append(Encoding.UTF8.GetString(pendingBytes.ToArray()));
            pendingBytes.Clear();
            return true;
        }
    }
}
