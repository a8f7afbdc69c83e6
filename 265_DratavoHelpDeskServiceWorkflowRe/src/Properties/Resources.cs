namespace Dratavo.HelpDesk.Service.Workflow.RestApi.Properties
{
    using System.Resources;

    /// <summary>
    /// Strings of Resources.resx: the title of a ticket made from an e-mail without subject, and the name given to a
    /// reporter whose name cannot be read from the e-mail address.
    /// </summary>
    public class Resources
    {
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("Dratavo.HelpDesk.Service.Workflow.RestApi.Properties.Resources", typeof(Resources).Assembly));

        public static string DefaultSubject => ResourceManager.GetString("DefaultSubject");

        public static string ReporterNamePlaceholder => ResourceManager.GetString("ReporterNamePlaceholder");
    }
}
