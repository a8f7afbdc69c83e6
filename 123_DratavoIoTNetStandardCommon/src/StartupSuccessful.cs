/*
 * Writes the fixed "Startup Successful" marker line to standard output.
 */
using System;

namespace Dratavo.IoT.NetStandardCommon
{
    public class StartupSuccessful
    {
        public const string Flag = "Startup Successful";

        public static void OutputFlag()
        {
            Console.WriteLine(Flag);
        }
    }
}
