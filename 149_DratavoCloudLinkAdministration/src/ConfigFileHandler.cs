/*
 * Exports and imports the Api and Clients sections of the app config as one password-protected
 * file. Export turns both sections into JSON, derives a 32-byte key from the password with
 * PBKDF2-SHA256 over a fresh 16-byte salt, and writes the salt followed by the AES output. Import
 * reads that layout back and derives the same key from the stored salt. It then parses the JSON
 * and replaces both sections in the shared app config with newly built ones.
 */
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dratavo.CloudLink.Common;
using Dratavo.CloudLink.Common.Config;
using Dratavo.CloudLinkAgent.NetCore.AppConfig;
using System;
using System.IO;

namespace Dratavo.CloudLink.Administration
{
    internal class ConfigFileHandler
    {
        private readonly IFileManager _fileManager;
        private readonly IAppConfig _appConfig;
        public const int SaltSize = 16;
        private const int KeyLength = 32;
        private const string CertificateValue = "Value";
        private const string CertificatePassword = "Password";
        private const string ClientsSectionName = "Clients";

        /// <summary>
        /// Creates instance of config file handler.
        /// </summary>
        /// <param name="appConfig">App config of Cloudlink Administration tool.</param>
        /// <param name="fileManager">File manager instance.</param>
        public ConfigFileHandler(IAppConfig appConfig, IFileManager fileManager)
        {
            _fileManager = fileManager ?? throw new ArgumentNullException("fileManager");
            if (appConfig != null)
                _appConfig = appConfig;
        }

        /// <summary>
        /// Encrypts the cloudlink configuration file and exports it to the given path.
        /// </summary>
        /// <param name="password">Password used to encrypt file.</param>
        /// <param name="path">Path to export file.</param>
        public void EncryptFile(string password, string path)
        {
            // A new salt on each export means the same password gives a different key and a
            // different file every time.
            var salt = BouncyCastleHashing.CreateSalt(SaltSize);
            // The salt goes in as Base64Url text, and the result comes back as Base64Url text that
            // is decoded to key bytes before encryption. DecryptedText repeats exactly these
            // steps, so any change here must be made there too.
            var hash = BouncyCastleHashing.PBKDF2_SHA256_GetHash(password, Base64UrlEncoder.Encode(salt), 10000, KeyLength);

            // Both sections must exist before anything is written, so a missing section leaves any
            // existing file at path untouched.
            var apiSection = _appConfig.GetSection<ApiSection>("Api");
            var clientSection = _appConfig.GetSection<ClientConfigurationSection>(ClientsSectionName);
            if (apiSection == null)
                throw new Exception("Api section not found");
            if (clientSection == null)
                throw new Exception("Client section not found");

            var encryptedText = AESFileEncryptionProvider.AESEncrypt(SerializeConfigSections(clientSection, apiSection), Base64UrlEncoder.DecodeBytes(hash), salt);
            using (var stream = new MemoryStream())
            {
                // The 16 unencrypted salt bytes lead the file, and DecryptedText reads exactly
                // SaltSize bytes back from the front to rebuild the key.
                stream.Write(salt, 0, salt.Length);
                stream.Write(encryptedText, 0, encryptedText.Length);
                _fileManager.WriteAllBytes(path, stream.ToArray());
            }
        }

        /// <summary>
        /// Decrypts the cloudlink configuration file from the given path.
        /// </summary>
        /// <param name="password">Password used to decrypt file.</param>
        /// <param name="path">Path to the cloudlink config file to be decrypted.</param>
        public void DecryptFile(string password, string path)
        {
            if(!_fileManager.Exists(path))
            {
                throw new UserVisibleException($"File '{path}' doesn't exist.");
            }

            var importedText = _fileManager.ReadAllBytes(path);
            var jObject = GetDeserializedText(password, path, importedText);

            // New sections are built instead of editing the loaded ones, so an import replaces
            // every client and Api value rather than merging them.
            var clientSection = new ClientConfigurationSection() { Information = new ClientConfigurationCollection() };
            var apiSection = new ApiSection();

            clientSection.Information.Clear();
            // Each property under Clients is one client keyed by name, and its inner Name, Id,
            // Salt and Hash values rebuild the element.
            foreach (JProperty item in jObject[ClientsSectionName])
            {
                var newClient = new ClientConfigurationElement(item.Value["Name"].Value<string>(), item.Value["Id"].Value<string>(), item.Value["Salt"].Value<string>(), item.Value["Hash"].Value<string>());
                clientSection.Information.Add(newClient);
            }
            // Every Api value is read by a fixed key that matches the property names
            // SerializeConfigSections writes.
            apiSection.ApiRoot = new ApiRootElement(jObject["Api"]["ApiRoot"].Value<string>());
            apiSection.HttpsPort = new HttpsPortElement(jObject["Api"]["HttpsPort"].Value<int>());
            apiSection.UserTokenPeriod = new UserTokenValidityPeriodElement(jObject["Api"]["UserTokenPeriod"].Value<double>());
            apiSection.ApiTokenPeriod = new ApiTokenValidityPeriodElement(jObject["Api"]["ApiTokenPeriod"].Value<double>());
            apiSection.Certificate = new CertificateElement(jObject["Api"]["Certificate"][CertificateValue].Value<string>(), jObject["Api"]["Certificate"][CertificatePassword].Value<string>());

            _appConfig.SetSection(apiSection);
            _appConfig.SetSection(clientSection);
        }

        private static JObject GetDeserializedText(string password, string path, byte[] importedText)
        {
            // Text that parses to anything other than a JSON object, such as an array or null, is
            // reported as a failed import.
            JObject jObject = JsonConvert.DeserializeObject(DecryptedText(password, importedText)) as JObject;
            if (jObject == null)
                throw new UserVisibleException($"Failed to import file '{path}'");
            return jObject;
        }

        /// <summary>
        /// Example: a 100-byte file gives a 16-byte salt and 84 bytes of ciphertext. A file shorter
        /// than 16 bytes makes Array.Copy throw before decryption starts.
        /// </summary>
        public static string DecryptedText(string password, byte[] importedText)
        {
            var salt = new byte[SaltSize];
            Array.Copy(importedText, salt, SaltSize);
            var hash = BouncyCastleHashing.PBKDF2_SHA256_GetHash(password, Base64UrlEncoder.Encode(salt), 10000, KeyLength);
            var textBytes = new byte[importedText.Length - SaltSize];
            Array.Copy(importedText, SaltSize, textBytes, 0, importedText.Length - SaltSize);

            var derivedBytesArray = Base64UrlEncoder.DecodeBytes(hash);
            try
            {
                return AESFileEncryptionProvider.AESDecrypt(textBytes, derivedBytesArray, salt);
            }
            catch(Exception exception)
            {
                // Any decryption failure, including one from a wrong password, is rewrapped with a
                // message for the user, and the original is kept as the inner exception.
                throw new UserVisibleException("Failed to decrypt file. Please check if password is correct", exception);
            }
            
        }

        /// <summary>
        /// Produces the JSON that EncryptFile encrypts: a Clients object keyed by client name, and
        /// an Api object with ApiRoot, ApiTokenPeriod, Certificate Value and Password, HttpsPort
        /// and UserTokenPeriod. A null Api element other than HttpsPort becomes a JSON null.
        /// </summary>
        public static string SerializeConfigSections(ClientConfigurationSection clientSection, ApiSection apiSection)
        {
            var valueJObject = new JObject();

            foreach (ClientConfigurationElement item in clientSection.Information)
            {
                var newClientJObject = new JProperty(item.Name,
                    new JObject
                    {
                        new JProperty("Name", item.Name),
                        new JProperty("Id", item.Id),
                        new JProperty("Hash", item.Hash),
                        new JProperty("Salt", item.Salt)
                    });
                // Two clients with the same name would make JObject.Add throw, since property
                // names in a JObject must be unique.
                valueJObject.Add(newClientJObject);
            }

            var clientJObject = new JProperty(ClientsSectionName, valueJObject);

            var apiJObject = new JProperty("Api",
                new JObject
                {
                    new JProperty("ApiRoot", apiSection.ApiRoot?.Value),
                    new JProperty("ApiTokenPeriod", apiSection.ApiTokenPeriod?.Value),
                    new JProperty("Certificate",
                        new JObject
                        {
                            new JProperty(CertificateValue, apiSection.Certificate?.Value),
                            new JProperty(CertificatePassword, apiSection.Certificate?.Password)
                        }),
                    new JProperty("HttpsPort", apiSection.HttpsPort.Value),
                    new JProperty("UserTokenPeriod", apiSection.UserTokenPeriod?.Value)
                });

            var mainObject = new JObject();

            mainObject.Add(clientJObject);
            mainObject.Add(apiJObject);

            return JsonConvert.SerializeObject(mainObject);
        }
        
    }
}
