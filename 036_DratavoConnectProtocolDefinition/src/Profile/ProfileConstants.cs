/*
 * Builds identifier constants by adding a shared prefix to each name, e.g. CheckIn is
 * "base-module#checkin".
 */
namespace Dratavo.Connect.ProtocolDefinitions.Models.Profile
{
    public class ProfileConstants
    {
        public class BaseModule
        {
            private const string ModulePrefix = "base-module#";

            public const string CheckIn = ModulePrefix + "checkin";
            public const string ModelId = ModulePrefix + "model-id";
        }
    }
}
