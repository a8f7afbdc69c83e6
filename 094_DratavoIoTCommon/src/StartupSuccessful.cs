/*
 * Writes the fixed text "Startup Successful" to standard output.
 */
namespace Dratavo.IoT.Common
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
