using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Cryptography
{
    /// <summary>
    /// Builds subject alternative names from a list such as "mailto://user@host.com,dnsname://sub.domain.com;upn@domain.com".
    /// Entries are separated by ',' or ';'. "mailto://" marks an e-mail address, "dnsname://" a DNS name, and any
    /// other entry is a user principal name.
    /// </summary>
    public static class AlternativeSubjectNameFactory
    {
        private const string MailPrefix = "mailto://";
        private const string DnsPrefix = "dnsname://";

        /// <summary>
        /// Creates a CertEnroll X509ExtensionAlternativeNames object for adding to a request.
        /// </summary>
        public static object Create(string alternativeSubjectName)
        {
            // Parse yields nothing for a blank list, so on that path this collection stays empty,
            // whereas the builder method returns null instead.
            dynamic alternativeNames = ComObjectFactory.CreateComObject(ComGuids.AlternativeNamesGuid);
            foreach (var (type, value) in Parse(alternativeSubjectName))
            {
                dynamic alternativeName = ComObjectFactory.CreateComObject(ComGuids.AlternativeNameGuid);
                alternativeName.InitializeFromString(type, value);
                alternativeNames.Add(alternativeName);
            }

            // Created after the loop, because InitializeEncode encodes the collection as it stands
            // at that point.
            dynamic extension = ComObjectFactory.CreateComObject(ComGuids.X509ExtensionAlternativeNamesGuid);
            extension.InitializeEncode(alternativeNames);
            return extension;
        }

        /// <summary>
        /// Returns a builder holding the listed names, or null when the list names none.
        /// </summary>
        public static SubjectAlternativeNameBuilder ConfigureSubjectAlternativeNamesBuilder(string alternativeSubjectName)
        {
            // Created lazily at the first parsed name, so a null result means the list held no
            // names.
            SubjectAlternativeNameBuilder builder = null;
            foreach (var (type, value) in Parse(alternativeSubjectName))
            {
                builder = builder ?? new SubjectAlternativeNameBuilder();
                if (type == AlternativeNameType.XcnCertAltNameRfc822Name)
                {
                    builder.AddEmailAddress(value);
                }
                else if (type == AlternativeNameType.XcnCertAltNameDnsName)
                {
                    builder.AddDnsName(value);
                }
                else
                {
                    // Any entry without a recognised prefix falls through to here.
                    builder.AddUserPrincipalName(value);
                }
            }

            return builder;
        }

        private static IEnumerable<(AlternativeNameType Type, string Value)> Parse(string alternativeSubjectName)
        {
            // Null, empty and whitespace-only lists yield no entries.
            if (string.IsNullOrWhiteSpace(alternativeSubjectName))
            {
                yield break;
            }

            // RemoveEmptyEntries drops the gap in "a,,b". An entry of spaces only survives the
            // split, trims to "" and is skipped by the length check.
            foreach (var entry in alternativeSubjectName.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var name = entry.Trim();
                if (name.StartsWith(MailPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    yield return (AlternativeNameType.XcnCertAltNameRfc822Name, name.Substring(MailPrefix.Length));
                }
                else if (name.StartsWith(DnsPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    yield return (AlternativeNameType.XcnCertAltNameDnsName, name.Substring(DnsPrefix.Length));
                }
                else if (name.Length > 0)
                {
                    yield return (AlternativeNameType.XcnCertAltNameUserPrincipleName, name);
                }
            }
        }
    }
}
