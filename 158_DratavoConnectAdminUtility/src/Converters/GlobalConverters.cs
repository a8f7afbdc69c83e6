/*
 * Supplies static value converters for XAML bindings: one maps a nullable certificate mode to
 * translated display text, the other compares two bound strings.
 */
using Avalonia.Data.Converters;
using Dratavo.Connect.Installer.Common;
using System;
using System.Linq;

namespace Dratavo.Connect.AdminUtility.Converters
{
    public static class GlobalConverters
    {
        public static FuncValueConverter<ServerCertificateMode?, string> CertModeToString { get; } = new(mode =>
        {
            return mode switch
            {
                ServerCertificateMode.UseRootCert => App.Translation("CertMode_UseRootCert"),
                ServerCertificateMode.UseCustomRootCert => App.Translation("CertMode_UseCustomRootCert"),
                ServerCertificateMode.LoadFromFile => App.Translation("CertMode_LoadFromFile"),
                ServerCertificateMode.LoadFromFileUseExistingInDb => App.Translation("CertMode_LoadFromFileUseExistingInDb"),
                ServerCertificateMode.UsePreInstalled => App.Translation("CertMode_UsePreInstalled"),
                null => string.Empty,
                _ => App.Translation("Common_InvalidOption")
            };
        });

        public static FuncMultiValueConverter<string, bool> AreStringsEqual { get; } = new(parameters =>
        {
            var items = parameters.ToList();
            // Any number of bound values other than two throws, so the XAML binding must supply
            // exactly two.
            if(items.Count != 2)
            {
                throw new ArgumentException("There must be 2 parameters");
            }

            // If either value is null the result is false, so two nulls do not count as equal.
            if(items[0] == null || items[1] == null)
            {
                return false;
            }

            // This comparison is ordinal and case-sensitive: "Abc" and "abc" give false.
            return string.Equals(items[0], items[1]);
        });
    }
}
