namespace Dratavo.HelpDesk.Framework.Client.Properties
{
    using System.Resources;

    /// <summary>
    /// Strings of Resources.resx, looked up by the validation attributes of the models.
    /// </summary>
    public class Resources
    {
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("Dratavo.HelpDesk.Framework.Client.Properties.Resources", typeof(Resources).Assembly));

        public static string Error_InvalidUrl => ResourceManager.GetString("Error_InvalidUrl");
    }
}
