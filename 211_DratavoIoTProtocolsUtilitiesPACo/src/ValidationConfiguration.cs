/*
 * Parses command-line arguments into validation-mode settings with the CommandLine library: a
 * switch that enables validation mode, input and output file paths, and an encryption key for
 * those files.
 */
using System;
using System.Linq;
using System.Reflection;
using CommandLine;
using Dratavo.IoT.NetStandardCommon.Logging;

namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    public class ValidationConfiguration : IValidationParameters
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Either returns a fully parsed instance or ends the process, so callers never see a
        /// partly parsed result.
        /// </summary>
        public static ValidationConfiguration Create(string[] args)
        {
            var parsedArgs = Parser.Default.ParseArguments<ValidationConfiguration>(args);
            if (parsedArgs.Errors.Any())
            {
                // Only the error tags are logged, giving the kinds of parse failure rather than
                // the argument values.
                Log.Error($"Errors when parsing command line arguments: {string.Join(", ", parsedArgs.Errors.Select(e => e.Tag))}");
                // Exits with code -1 before the return is reached, because Value is not a usable
                // parsed instance when parsing fails.
                Environment.Exit(-1);
            }

            return parsedArgs.Value;
        }

        /// <summary>
        /// As a bool option it works as a switch: present means true, absent means false.
        /// </summary>
        [Option("validate", HelpText = "Run the PA in validation mode. Use when spawning the PA as a separate process from the installer")]
        public bool RunInValidationMode { get; set; }

        [Option("validate_inputFilePath", HelpText = "File path for the data to be loaded in and verified when running in validation mode")]
        public string ValidationModeInputFilePath { get; set; }

        [Option("validate_outputFilePath", HelpText = "File path for the validation response to be saved to when running in validation mode")]
        public string ValidationModeOutputFilePath { get; set; }

        [Option("validate_encryptionKey", HelpText = "Encryption key used to encrypt and decrypt the data files used when running in validation mode")]
        public string ValidationModeInitDataFileEncryptionKey { get; set; }
    }
}
