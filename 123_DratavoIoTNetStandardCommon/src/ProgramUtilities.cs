using System;

namespace Dratavo.IoT.NetStandardCommon
{
    // ProgramUtilities - static methods that are shared between different programs, such as ManagementService and ProtocolAdapter
    public class ProgramUtilities
    {
        /// <summary>
        /// Matches only the exact "-test" in any case. "--test" or "/test" does not count.
        /// </summary>
        public static bool HasTestArgument()
        {
            var commandLineArguments = Environment.GetCommandLineArgs();
            return HasTestArgument(commandLineArguments);
        }

        private static bool HasTestArgument(string[] arguments)
        {
            return Array.Exists(arguments, x => string.Equals(x, "-test", StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
