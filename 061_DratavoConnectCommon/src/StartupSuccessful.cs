/*
 * Writes a fixed startup marker line to standard output on request.
 */
using System;

namespace Dratavo.Connect.Common;

public class StartupSuccessful
{
    public const string Flag = "Startup Successful";

    public static void OutputFlag()
    {
        Console.WriteLine(Flag);
    }
}
