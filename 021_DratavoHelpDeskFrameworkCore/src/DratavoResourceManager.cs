namespace Dratavo.HelpDesk.Framework.Core
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Resources;
    using log4net;

    /// <summary>
    /// The resource manager of the framework's and modules' Resources classes: a string their resources lack (or
    /// resources not embedded under the expected name) is logged and answered with its name instead of null or a
    /// <see cref="MissingManifestResourceException"/>.
    /// </summary>
    public class DratavoResourceManager : ResourceManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DratavoResourceManager));

        public DratavoResourceManager(string baseName, Assembly assembly)
            : base(baseName, assembly)
        {
        }

        public override string GetString(string name, CultureInfo culture)
        {
            string value = null;
            try
            {
                value = base.GetString(name, culture);
            }
            catch (MissingManifestResourceException e)
            {
                Log.Warn("Resources " + BaseName + " are missing.", e);
            }

            if (value == null)
            {
                Log.WarnFormat("Resource string {0} is missing from {1}.", name, BaseName);
                return name;
            }

            return value;
        }

        /// <summary>
        /// Puts a <see cref="DratavoResourceManager"/> over the same resources in place of the generated
        /// <paramref name="resourcesType"/>'s cached resource manager.
        /// </summary>
        public static void ReplaceResourcesResourceManager(Type resourcesType)
        {
            if (resourcesType == null)
            {
                throw new ArgumentNullException(nameof(resourcesType));
            }

            const BindingFlags Static = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            var field = resourcesType.GetFields(Static).FirstOrDefault(f => f.FieldType == typeof(ResourceManager));
            var current = resourcesType.GetProperty("ResourceManager", Static)?.GetValue(null) as ResourceManager;
            if (field == null || current == null)
            {
                throw new ArgumentException(resourcesType.FullName + " is not a Resources class.", nameof(resourcesType));
            }

            if (!(current is DratavoResourceManager))
            {
                field.SetValue(null, new DratavoResourceManager(current.BaseName, resourcesType.Assembly));
            }
        }
    }
}
