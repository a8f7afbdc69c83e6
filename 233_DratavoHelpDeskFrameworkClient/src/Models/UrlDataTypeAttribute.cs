/*
 * Validates that a value is an absolute URI whose scheme is in a case-insensitive allow list and,
 * if configured, that it has no fragment. All constructors pass through the two-argument one,
 * which falls back to HTTP, HTTPS and FTP when no schemes are given. It upper-cases the list once,
 * so IsValid only needs to upper-case the incoming scheme.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Dratavo.HelpDesk.Framework.Core;

namespace Dratavo.HelpDesk.Framework.Client.Models
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public sealed class UrlDataTypeAttribute : DataTypeAttribute
    {
        private readonly string[] _supportedSchemes;

        private readonly bool _allowFragmentsInUrl;

        public UrlDataTypeAttribute() : this(null, true)
        {
        }

        public UrlDataTypeAttribute(bool allowFragmentsInUrl) : this(null, allowFragmentsInUrl)
        {
        }

        public UrlDataTypeAttribute(string[] supportedSchemes) : this(supportedSchemes, true)
        {
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this default is already set when
        /// the constructor reads it.
        /// </summary>
        private readonly string[] _validSchemes = { "HTTP", "HTTPS", "FTP" };

        public UrlDataTypeAttribute(string[] supportedSchemes, bool allowFragmentsInUrl) : base(DataType.Url)
        {
            if (supportedSchemes == null)
            {
                supportedSchemes = _validSchemes;
            }

            _supportedSchemes = supportedSchemes.Select(n => n.ToUpperInvariant()).ToArray();
            _allowFragmentsInUrl = allowFragmentsInUrl;
        }

        public override bool IsValid(object value)
        {
            var valueAsString = value as string;
            // Null and non-string values pass, which leaves presence checks to attributes such as
            // Required.
            if (valueAsString == null)
            {
                return true;
            }

            Uri uri;
            // Relative input such as a bare path fails here because UriKind.Absolute is required.
            var result = Uri.TryCreate(valueAsString, UriKind.Absolute, out uri);
            return result &&
                   _supportedSchemes.Contains(uri.Scheme.ToUpperInvariant()) &&
                   (_allowFragmentsInUrl || IEnumerableExtensions.IsNullOrEmpty<char>(uri.Fragment));
        }

        public System.Collections.Generic.IEnumerable<string> SupportedSchemes
        {
            get
            {
                return _supportedSchemes;
            }
        }

        public bool AllowFragmentsInUrl
        {
            get
            {
                return _allowFragmentsInUrl;
            }
        }
    }
}
