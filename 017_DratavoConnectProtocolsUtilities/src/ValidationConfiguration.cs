/*
 * Parses command-line arguments with the CommandLine library into the settings for running the PA
 * in validation mode. These are the mode flag, the input and output file paths, the data file
 * encryption key and a debugger switch. Create either returns the parsed object, or logs the parse
 * errors and ends the process.
 */
using System;
using System.Linq;
using System.Reflection;
using CommandLine;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Protocols.Utilities.PACommon
{
    public class ValidationConfiguration : IValidationParameters
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        [Option("validate", HelpText = "Run the PA in validation mode. Use when spawning the PA as a separate process from the installer")]
        public bool RunInValidationMode { get; set; }

        [Option("validate_inputFilePath", HelpText = "File path for the data to be loaded in and verified when running in validation mode")]
        public string ValidationModeInputFilePath { get; set; }

        [Option("validate_outputFilePath", HelpText = "File path for the validation response to be saved to when running in validation mode")]
        public string ValidationModeOutputFilePath { get; set; }

        [Option("validate_encryptionKey", HelpText = "Encryption key used to encrypt and decrypt the data files used when running in validation mode")]
        public string ValidationModeInitDataFileEncryptionKey { get; set; }

        [Option("runWithDebugger", HelpText = "Attach a debugger when running in validation mode. Use when spawning the PA as a separate process from the installer")]
        public bool RunWithDebugger { get; set; }

        public static ValidationConfiguration Create(string[] args)
        {
            var parsedArgs = Parser.Default.ParseArguments<ValidationConfiguration>(args);
            // For this parser, a help or version request also counts as an error, so it too ends
            // the process with -1 after the library prints its text.
            if (parsedArgs.Errors.Any())
            {
                Log.Error($"Errors when parsing command line arguments: {string.Join(", ", parsedArgs.Errors.Select(e => e.Tag))}");
                // Exit stops the process here, so the return below is reached only when parsing
                // succeeded.
                Environment.Exit(-1);
            }

            return parsedArgs.Value;
        }
    }
}
