/*
 * Contract for protecting a named configuration section of a given type.
 */
using System.Configuration;

namespace Dratavo.CloudLink.Common.Config
{
    public interface IEncryptSectionHandler
    {
        void ProtectSection<T>(string sectionName) where T : ConfigurationSection;
    }
}
