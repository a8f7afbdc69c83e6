using Microsoft.Extensions.Configuration;
using Dratavo.Connect.Common.Encryption;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Protocols.Stacks.Base;

/// <summary>
/// Different PA's will need different config values. They should create a class that inherits from <see cref="BaseConfiguration"/> and add them. This class is to populate the <see cref="BaseConfiguration"/> specific values
/// </summary>
public class BaseConfigurationInitializer<TConfig>(IConfigurationRoot configurationFromFile) 
    where TConfig : BaseConfiguration
{
    /// <summary>
    /// Current configuration, set after running <see cref="InitializeAndGetConfig"/>
    /// </summary>
    protected TConfig Configuration { get; private set; } = null!;
    protected IConfigurationRoot ConfigurationFromFile { get; } = configurationFromFile;
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodInfo.GetCurrentMethod()?.DeclaringType);

    /// <summary>
    /// Will read in the config values from appsettings.json and populate the correct fields for the Base configuration, return object is <see cref="TConfig"/>.
    /// Should only be called once. Multiple calls of this method will result in unintended results
    /// </summary>
    public virtual TConfig InitializeAndGetConfig()
    {
        // A missing AppSettings section gives null here, and the next step then fails on it.
        Configuration = ConfigurationFromFile.GetSection("AppSettings").Get<TConfig>()!;

        // Validation must run before the encryption utility is built, because that uses the
        // required key and certificate name.
        ValidateConfiguration();
        CreateGlobalConfigEncryptionUtility();
        // Decryption uses the global instance, so it must follow
        // CreateGlobalConfigEncryptionUtility.
        DecryptCommonCertificatePasswords();

        // Server lists are built last, after validation, from the bound address and port strings.
        Configuration.InitManagementServersList();
        Configuration.InitPrintServersList();

        return Configuration;
    }

    protected virtual void CreateGlobalConfigEncryptionUtility()
    {
        ConfigEncryptionUtility.Initialize(new ConfigEncryptionUtility(Configuration.EncryptionKeySecured,
            Configuration.EncryptionCertificateFileName));
    }

    private void ValidateConfiguration()
    {
        var validationResults = new List<ValidationResult>();
        var validationContext = new ValidationContext(Configuration);

        var validationResult = Validator.TryValidateObject(Configuration, validationContext, validationResults, validateAllProperties: true);

        if (!validationResult)
        {
            // Joins every failed validation result so all missing settings are reported at once.
            throw new Exception($"Config validation failed with reasons: {string.Join(" ", validationResults)}");
        }
    }
    
    private void DecryptCommonCertificatePasswords()
    {
        Configuration.CertificatePassword = ConfigEncryptionUtility.Instance.DecryptConfigValue(Configuration.CertificatePasswordSecured);
    }
}
