/*
 * Wraps a System.Configuration Configuration object so callers can read typed sections, replace a
 * section by its name and save the change to disk.
 */
using System;
using System.Configuration;
using Dratavo.CloudLinkAgent.NetCore.AppConfig;

namespace Dratavo.CloudLink.Common.Config
{
    public sealed class AppConfig: IAppConfig
    {
        private readonly Configuration _configuration;
            
        public AppConfig(Configuration configuration)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public T FindSection<T>(string sectionName) where T: ConfigurationSection
        {
            if (string.IsNullOrWhiteSpace(sectionName))
            {
                throw new ArgumentException(sectionName);
            }
            // Returns null when no section has that name; a section of another type throws
            // InvalidCastException.
            return (T) _configuration.GetSection(sectionName);
        }

        public void SetSection<T>(T section) where T : ConfigurationSection, INamed
        {
            if (section == null)
            {
                throw new ArgumentNullException(nameof(section));
            }

            // Sections.Add throws if the name is already present, so any existing section is
            // removed first. Each SetSection call then saves straight away, so every call writes
            // the file.
            if (_configuration.GetSection(section.Name) != null)
            {
                _configuration.Sections.Remove(section.Name);
            }

            _configuration.Sections.Add(section.Name, section);
            Save();
        }

        public void Save()
        {
            // Modified mode writes only the properties that have changed.
            _configuration.Save(ConfigurationSaveMode.Modified);
        }
    }
}
