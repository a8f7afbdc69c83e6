namespace Dratavo.HelpDesk.Framework.AccessControl.Properties
{
    using System.Resources;

    /// <summary>
    /// Strings of Resources.resx.
    /// </summary>
    public class Resources
    {
        private static ResourceManager _resourceManager;

        /// <summary>
        /// The base name must equal the embedded resource name, or GetString returns null.
        /// </summary>
        public static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("Dratavo.HelpDesk.Framework.AccessControl.Properties.Resources", typeof(Resources).Assembly));

        public static string AccessForbiddenMessage => ResourceManager.GetString("AccessForbiddenMessage");
    }
}
