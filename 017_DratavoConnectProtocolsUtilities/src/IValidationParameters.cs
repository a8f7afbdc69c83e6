/*
 * Validation-mode settings: input and output file paths plus the init data file's encryption key.
 */
namespace Dratavo.Connect.Protocols.Utilities.PACommon
{
    public interface IValidationParameters
    {
        string ValidationModeInputFilePath { get; }
        string ValidationModeOutputFilePath { get; }
        string ValidationModeInitDataFileEncryptionKey { get; }
    }
}
