using System;
using System.Collections.Generic;

namespace Dratavo.Utilities.Extensions
{
    internal static class StringExtensions
    {
        /// <summary>
        /// Replaces each %name% placeholder with the value of the parameter of that name (names
        /// compared without case); a placeholder with no matching parameter is left as it is.
        /// </summary>
        public static string ReplaceParameters(this string template, IDictionary<string, string?> parameters)
        {
            if (template == null || parameters == null)
                return template;

            var result = template;
            foreach (var parameter in parameters)
            {
                result = result.Replace("%" + parameter.Key + "%", parameter.Value ?? string.Empty, StringComparison.OrdinalIgnoreCase);
            }

            return result;
        }
    }
}

namespace Dratavo.CloudLink.Common
{
    internal static class TextUtilsExtensions
    {
        public static string ToUnreadableString(this string text) => TextUtils.ToUnreadableString(text);

        public static string FromUnreadableString(this string text) => TextUtils.FromUnreadableString(text);
    }
}
