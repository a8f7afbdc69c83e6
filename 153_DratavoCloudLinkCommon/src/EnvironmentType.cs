/*
 * Kinds of environment the program runs in: production, local development, tests.
 */
namespace Dratavo.CloudLink.Common
{    
    public enum EnvironmentType
    {
        Production,
        LocalDevelopment,
        Tests
    }
}
