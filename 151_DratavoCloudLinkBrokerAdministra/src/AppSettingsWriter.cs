using System.Runtime.InteropServices;
using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.NetStandard.Cryptography;
using Dratavo.NetStandard.Json;
using Dratavo.NetStandard.Abstractions.Cryptography;




namespace Dratavo.CloudLink.Broker.Administration;

/// <summary>
///     The application settings writer.
/// </summary>
internal static class AppSettingsWriter
{
    /// <summary>
    ///     The method to write a new value to the application settings.
    /// </summary>
    /// <param name="appSettingsFilePath">
    ///     The path to the 'appSettings.json' file.
    /// </param>
    /// <param name="property">
    ///     The property to change.
    /// </param>
    /// <param name="value">
    ///     The value of the property.
    /// </param>
    public static void Write(string appSettingsFilePath, ConfigurationPropertyInfo property, string value)
    {
        // On Windows, secret values are encrypted with the default provider; elsewhere the cloud
        // provider built from the "Aws" section is used instead.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            value = property.Encrypted ? CryptoProviderFactory.CreateDefaultCryptoProvider().EncryptText(value) : value;
        }
        else
        {
            // The Aws section is read even when the property is not encrypted, so a non-Windows
            // write needs a readable settings file first.
            var parameterStoreConfiguration = AdministrationUtils.GetAwsSystemManagerConfiguration(appSettingsFilePath);
            value = property.Encrypted 
                ? CryptoProviderFactory.CreateCloudCryptoProvider(
                    parameterStoreConfiguration.Region,
                    parameterStoreConfiguration.Name,
                    parameterStoreConfiguration.ClientId,
                    parameterStoreConfiguration.ClientSecret,
                    parameterStoreConfiguration.AwsProfile
                ).EncryptText(value) 
                : value;
        }
        
        // The key uses ":" separators, such as "Kestrel:Endpoints:https:Url", and names the JSON
        // path to update.
        JsonModificationUtils.ModifyJsonFile(
            appSettingsFilePath,
            builder => builder.UpdateValueWithPath(value, property.Key)
        );
    }
}
