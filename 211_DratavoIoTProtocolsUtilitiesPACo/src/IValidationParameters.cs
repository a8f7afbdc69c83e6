/*
 * Validation-mode settings: input and output file paths and an encryption key for the init-data
 * file.
 */
namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    public interface IValidationParameters
    {
        string ValidationModeInputFilePath { get; }

        string ValidationModeOutputFilePath { get; }

        string ValidationModeInitDataFileEncryptionKey { get; }
    }
}
